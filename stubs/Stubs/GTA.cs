// Stand-in for ScriptHookVDotNet v3 (namespaces GTA, GTA.Math, GTA.Native, GTA.UI), the script host of
// Grand Theft Auto V, which can't run here. Only the members that DoorLockSystem calls, written from
// its calls; the world is a list of props that the stand-in game program (stubs/Game) fills, and what
// the game would show is written to standard output as plain lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GTA.Math;

[assembly: InternalsVisibleTo("Game")]

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
    }

    public enum WindowTitle { EnterMessage20 }

    public enum MarkerType { VerticalCylinder }

    public static class Game
    {
        public static Player Player { get; } = new Player();

        /// <summary>The frame number and the key pressed in it, set by the game program.</summary>
        internal static int Frame;
        internal static Keys FrameKey;

        public static string GetUserInput(WindowTitle title, string defaultText, int maxLength)
        {
            Console.WriteLine("[input] " + title + " (default: " + defaultText + ", max " + maxLength + ")");
            string text = Console.ReadLine() ?? "";
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class Ped
    {
        public Vector3 Position { get; set; }
    }

    public struct Model
    {
        // Every model stands in the world as a door-sized box.
        static readonly Vector3 BoxMin = new Vector3(-0.5f, -0.05f, 0f), BoxMax = new Vector3(0.5f, 0.05f, 2.2f);

        public Model(int hash) { Hash = hash; }

        public int Hash { get; }

        public void GetDimensions(out Vector3 minimum, out Vector3 maximum)
        {
            minimum = BoxMin;
            maximum = BoxMax;
        }
    }

    public class Prop
    {
        public int Handle { get; internal set; }
        public Model Model { get; internal set; }
        public Vector3 Position { get; internal set; }
        public Vector3 Rotation { get; internal set; }
        internal bool Frozen;

        public bool Exists() => World.Props.Contains(this);

        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            // Turned about X, then Y, then Z, by the rotation's degrees.
            Turn(ref offset.Y, ref offset.Z, Rotation.X);
            Turn(ref offset.Z, ref offset.X, Rotation.Y);
            Turn(ref offset.X, ref offset.Y, Rotation.Z);
            return new Vector3(Position.X + offset.X, Position.Y + offset.Y, Position.Z + offset.Z);
        }

        static void Turn(ref float a, ref float b, float degrees)
        {
            double r = degrees * System.Math.PI / 180, cos = System.Math.Cos(r), sin = System.Math.Sin(r);
            float turned = (float)(a * cos - b * sin);
            b = (float)(a * sin + b * cos);
            a = turned;
        }
    }

    public static class World
    {
        internal static readonly List<Prop> Props = new List<Prop>();

        public static Prop GetClosestProp(Vector3 position, float radius, params Model[] models)
        {
            Prop closest = null;
            foreach (Prop prop in Props)
            {
                if (prop.Position.DistanceTo(position) > radius || (models.Length > 0 && Array.FindIndex(models, m => m.Hash == prop.Model.Hash) < 0))
                    continue;
                if (closest == null || prop.Position.DistanceTo(position) < closest.Position.DistanceTo(position))
                    closest = prop;
            }
            return closest;
        }

        public static void DrawMarker(MarkerType type, Vector3 position, Vector3 direction, Vector3 rotation, Vector3 scale, Color color)
        {
            Console.WriteLine("[marker] " + type + " at " + position + " scale " + scale + " color " + color.A + " " + color.R + " " + color.G + " " + color.B);
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3();

        public float DistanceTo(Vector3 other) =>
            (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###}", X, Y, Z);
    }
}

namespace GTA.Native
{
    public enum Hash { SET_ENTITY_COORDS, SET_ENTITY_ROTATION, FREEZE_ENTITY_POSITION, DRAW_BOX }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            if (hash == Hash.DRAW_BOX)
            {
                Console.WriteLine("[box] " + string.Join(" ", Array.ConvertAll(arguments, a => Convert.ToString(a, CultureInfo.InvariantCulture))));
                return;
            }
            Prop prop = World.Props.Find(p => p.Handle == (int)arguments[0]);
            if (prop == null)
                return;
            // Only the handle and the next one or three values are read. Any trailing arguments
            // that the game's natives take, such as the rotation order of SET_ENTITY_ROTATION, are
            // ignored, so a stored rotation is always applied about X, then Y, then Z, as in
            // GetOffsetPosition.
            if (hash == Hash.FREEZE_ENTITY_POSITION)
                prop.Frozen = (bool)arguments[1];
            else if (hash == Hash.SET_ENTITY_COORDS)
                prop.Position = new Vector3((float)arguments[1], (float)arguments[2], (float)arguments[3]);
            else
                prop.Rotation = new Vector3((float)arguments[1], (float)arguments[2], (float)arguments[3]);
        }
    }
}

namespace GTA.UI
{
    public static class Notification
    {
        public static void Show(string message) => Console.WriteLine("[notification] " + message.Replace("\n", " | "));
    }

    public class CustomSprite
    {
        readonly string file;

        /// <summary>
        /// Only the file name is kept. Size, screen position, color, rotation and centering are
        /// dropped, unlike ScriptHookVDotNet, which draws the texture with them.
        /// </summary>
        public CustomSprite(string filename, SizeF size, PointF position, Color color, float rotation, bool centered)
        {
            file = System.IO.Path.GetFileName(filename);
        }

        public void WorldDraw(Vector3 position) => Console.WriteLine("[sprite] " + file + " at " + position);
    }
}
