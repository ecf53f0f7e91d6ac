using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>A fresh copy of the built game folder, and the stand-in game program played in it.</summary>
sealed class GameFolder
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "doorlock-" + Guid.NewGuid().ToString("N"));

    public GameFolder()
    {
        string built = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(built, "game", "Game.exe")))
            built = Path.GetDirectoryName(built);
        // Only what the build laid out: no saves, and none of the Windows-named links of an earlier run.
        foreach (string folder in new[] { "", "scripts", Path.Combine("scripts", "DoorGateLock") })
        {
            Directory.CreateDirectory(Path.Combine(Root, folder));
            foreach (string file in Directory.GetFiles(Path.Combine(built, "game", folder)))
                if (Array.IndexOf(new[] { ".exe", ".dll", ".png", ".wav" }, Path.GetExtension(file)) >= 0 && !Path.GetFileName(file).Contains("\\"))
                    File.Copy(file, Path.Combine(Root, folder, Path.GetFileName(file)));
        }
    }

    /// <summary>Plays the lines, given alone or in arrays, one frame after each, and returns what the game printed.</summary>
    public string Play(params object[] steps)
    {
        var lines = new List<string>();
        foreach (object step in steps)
            lines.AddRange(step as string[] ?? new[] { (string)step });
        var start = new ProcessStartInfo("mono", "Game.exe")
        {
            WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process game = Process.Start(start))
        {
            game.StandardInput.Write(string.Join("\n", lines) + "\n");
            game.StandardInput.Close();
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return output;
        }
    }

    public string this[string file]
    {
        get => File.ReadAllText(Path.Combine(Root, "scripts", "DoorGateLock", file));
        set => File.WriteAllText(Path.Combine(Root, "scripts", "DoorGateLock", file), value);
    }
}
