// Stand-in for Grand Theft Auto V with ScriptHookVDotNet: a console program that does the host's part.
// Like ScriptHookVDotNet it loads each script class from the DLLs in scripts/, in an AppDomain whose
// base directory is scripts/, with the game folder as working directory. Then each line read from
// standard input is one thing the player does, and one frame runs after it (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GTA;
using GTA.Math;

static class Program
{
    static int lastHandle;

    [DllImport("libc")]
    static extern int symlink(string target, string link);

    static void Main(string[] args)
    {
        if (AppDomain.CurrentDomain.FriendlyName != "ScriptDomain")
        {
            var setup = new AppDomainSetup { ApplicationBase = Path.GetFullPath("scripts") };
            AppDomain.CreateDomain("ScriptDomain", null, setup).ExecuteAssembly(Assembly.GetEntryAssembly().Location, args);
            return;
        }

        // The script names its files with Windows paths. MONO_IOMAP=all maps them when a file is opened,
        // but not when File.Exists asks, so each file and folder under scripts/ also gets its Windows name.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
            foreach (string path in Directory.GetFileSystemEntries("scripts", "*", SearchOption.AllDirectories))
            {
                symlink(path, path.Replace('/', '\\'));
                if (Directory.Exists(path))
                    symlink(path, path.Replace('/', '\\') + "\\");
            }

        var scripts = new List<Script>();
        foreach (string dll in Directory.GetFiles("scripts", "*.dll"))
            foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
                if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                {
                    scripts.Add((Script)Activator.CreateInstance(type));
                    Console.WriteLine("[game] loaded " + type.Name);
                }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Game.Frame++;
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Do(words, scripts);
                foreach (Script script in scripts)
                    script.RaiseTick();
            }
            catch (Exception e)
            {
                Console.WriteLine("[error] " + e);
            }
            Game.FrameKey = Keys.None;
        }
    }

    static void Do(string[] words, List<Script> scripts)
    {
        float[] numbers = Array.ConvertAll(words, w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : 0f);
        Prop prop = words.Length > 1 ? World.Props.Find(p => p.Handle == (int)numbers[1]) : null;
        switch (words.Length > 0 ? words[0] : "")
        {
            case "key":
                Game.FrameKey = (Keys)Enum.Parse(typeof(Keys), words[1], true);
                foreach (Script script in scripts)
                    script.RaiseKeyDown(Game.FrameKey);
                break;
            case "prop":
                prop = new Prop { Handle = ++lastHandle, Model = new Model(int.Parse(words[1])) };
                World.Props.Add(prop);
                Place(prop, numbers);
                Console.WriteLine("[prop] " + prop.Handle);
                break;
            case "remove":
                World.Props.Remove(prop);
                break;
            case "move":
                Place(prop, numbers);
                break;
            case "goto":
                Game.Player.Character.Position = new Vector3(numbers[1], numbers[2], numbers[3]);
                break;
            case "props":
                foreach (Prop p in World.Props)
                    Console.WriteLine("[prop] " + p.Handle + " model " + p.Model.Hash + " at " + p.Position + " rotation " + p.Rotation + (p.Frozen ? " frozen" : " free"));
                break;
            case "":
                break;
            default:
                Console.WriteLine("[game] commands: key NAME, prop MODEL X Y Z [RX RY RZ], remove HANDLE, move HANDLE X Y Z [RX RY RZ], goto X Y Z, props");
                break;
        }
    }

    static void Place(Prop prop, float[] numbers)
    {
        prop.Position = new Vector3(numbers[2], numbers[3], numbers[4]);
        if (numbers.Length > 7)
            prop.Rotation = new Vector3(numbers[5], numbers[6], numbers[7]);
    }
}
