// The example's entry point: starts the scene named on the command line and plays the input read from standard input.
public static class Program
{
    public static void Main(string[] args)
    {
        // Saves go to MTS_DATA if set, else to a fresh folder, so each run starts from the same state.
        string data = System.Environment.GetEnvironmentVariable("MTS_DATA");
        if (string.IsNullOrEmpty(data))
            data = System.IO.Directory.CreateTempSubdirectory("mts-example-").FullName;
        // Also creates an MTS_DATA folder that does not exist yet. An existing folder is left as
        // it is.
        System.IO.Directory.CreateDirectory(data);
        UnityEngine.Host.DataPath = data;
        Game.Setup();
        // With no argument, the tutorial scene starts.
        Game.Start(args.Length > 0 ? args[0] : "tutorial");
        string line;
        // Runs until standard input ends.
        while ((line = System.Console.ReadLine()) != null)
            Game.Execute(line);
    }
}
