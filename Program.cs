namespace ScaResolver;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("usage: ScaResolver offline -s <folder> -r <results.json>");
        return 1;
    }
}
