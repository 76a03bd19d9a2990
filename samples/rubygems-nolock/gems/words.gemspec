Gem::Specification.new do |s|
  s.name = "words"
  s.version = "2.1.0"
  s.summary = "Words for the sample"
  s.authors = ["Sample"]
  s.license = "MIT"
  s.files = []
end
