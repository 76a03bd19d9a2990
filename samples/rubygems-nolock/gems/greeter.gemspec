Gem::Specification.new do |s|
  s.name = "greeter"
  s.version = "1.0.0"
  s.summary = "Greets, with words"
  s.authors = ["Sample"]
  s.license = "MIT"
  s.files = []
  s.add_dependency "words", "~> 2.0"
end
