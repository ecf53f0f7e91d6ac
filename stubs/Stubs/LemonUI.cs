// Stand-in for LemonUI (namespaces LemonUI, LemonUI.Menus), the menu library the script draws its
// menus with. Only the members that DoorLockSystem calls, written from its calls. A visible menu takes
// the frame's key in Process, as LemonUI takes the game's controls, and the open menus are written to
// standard output when they change.
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GTA;
using LemonUI.Menus;

namespace LemonUI
{
    public class ObjectPool
    {
        readonly List<NativeMenu> menus = new List<NativeMenu>();
        string shown = "";

        public void Add(NativeMenu menu) => menus.Add(menu);

        public void Process()
        {
            foreach (NativeMenu menu in menus)
                menu.Process();

            var screen = new StringBuilder();
            foreach (NativeMenu menu in menus)
                if (menu.Visible)
                    screen.Append(menu.Render());
            string now = screen.ToString();
            if (now != shown)
                Console.Write(now.Length > 0 ? now : "[menu] closed" + Environment.NewLine);
            shown = now;
        }
    }
}

namespace LemonUI.Menus
{
    public enum MenuMouseBehavior { Disabled }

    public class NativeItem
    {
        public NativeItem(string title) { Title = title; }

        public string Title { get; set; }

        public event EventHandler Activated;

        internal void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NativeMenu
    {
        readonly List<NativeItem> items = new List<NativeItem>();
        readonly string title;
        NativeMenu parent;
        int selected;
        bool visible;
        int shownFrame;

        /// <summary>
        /// The subtitle is dropped and never rendered, unlike LemonUI, which shows it under the
        /// banner.
        /// </summary>
        public NativeMenu(string title, string subtitle) { this.title = title; }

        /// <summary>
        /// The value is stored but nothing here reads it, whereas in LemonUI Disabled turns off
        /// mouse control of the menu.
        /// </summary>
        public MenuMouseBehavior MouseBehavior { get; set; }

        public NativeItem SelectedItem => items.Count > 0 ? items[selected] : null;

        /// <summary>A menu takes keys only from the frame after it became visible.</summary>
        public bool Visible
        {
            get => visible;
            set
            {
                if (value && !visible)
                    shownFrame = Game.Frame;
                visible = value;
            }
        }

        public void Add(NativeItem item) => items.Add(item);

        public void AddSubMenu(NativeMenu menu, string title)
        {
            var item = new NativeItem(title);
            item.Activated += (s, e) =>
            {
                Visible = false;
                menu.Visible = true;
            };
            menu.parent = this;
            Add(item);
        }

        public void Clear()
        {
            items.Clear();
            selected = 0;
        }

        internal void Process()
        {
            if (!Visible || Game.Frame == shownFrame)
                return;
            if (Game.FrameKey == Keys.Up && items.Count > 0)
                selected = (selected + items.Count - 1) % items.Count;
            else if (Game.FrameKey == Keys.Down && items.Count > 0)
                selected = (selected + 1) % items.Count;
            else if (Game.FrameKey == Keys.Enter)
                SelectedItem?.Activate();
            else if (Game.FrameKey == Keys.Back)
            {
                Visible = false;
                if (parent != null)
                    parent.Visible = true;
            }
        }

        internal string Render()
        {
            var text = new StringBuilder("[menu] " + title + Environment.NewLine);
            for (int i = 0; i < items.Count; i++)
                text.Append(i == selected ? "  > " : "    ").Append(items[i].Title).Append(Environment.NewLine);
            return text.ToString();
        }
    }
}
