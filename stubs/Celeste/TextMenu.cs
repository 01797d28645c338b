// Stand-in for the game's menu (Celeste.TextMenu) and Everest's menu items (Celeste.TextMenuExt): items keep
// their label, value and handlers; Left/Right/Confirm act as a player's button presses would.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Celeste {
    public class TextMenu {
        public List<Item> Items { get; } = new List<Item>();

        public TextMenu Add(Item item) {
            Items.Add(item);
            return this;
        }

        public abstract class Item {
            public bool Visible = true;
            public bool Disabled;
            public string Description;
            public string Label;

            public virtual string Value => "";

            public virtual void LeftPressed() { }

            public virtual void RightPressed() { }

            public virtual void ConfirmPressed() { }

            /// <summary>
            /// Only stores the text and ignores containingMenu, unlike Everest's AddDescription,
            /// which inserts a header into that menu below the item that eases in while the item is
            /// selected.
            /// </summary>
            public Item AddDescription(TextMenu containingMenu, string description) {
                Description = description;
                return this;
            }
        }

        public class Option<T> : Item {
            public List<Tuple<string, T>> Values = new List<Tuple<string, T>>();
            public int Index;
            public Action<T> OnValueChange;

            public Option(string label) {
                Label = label;
            }

            public Option<T> Add(string display, T value, bool selected = false) {
                Values.Add(Tuple.Create(display, value));
                if (selected) {
                    Index = Values.Count - 1;
                }
                return this;
            }

            public Option<T> Change(Action<T> action) {
                OnValueChange = action;
                return this;
            }

            public override string Value => Index < Values.Count ? Values[Index].Item1 : "";

            public override void LeftPressed() => Move(-1);

            public override void RightPressed() => Move(1);

            private void Move(int step) {
                if (Index + step >= 0 && Index + step < Values.Count) {
                    Index += step;
                    OnValueChange?.Invoke(Values[Index].Item2);
                }
            }
        }

        public class OnOff : Option<bool> {
            public OnOff(string label, bool on) : base(label) {
                Add("OFF", false, !on);
                Add("ON", true, on);
            }
        }

        public class Slider : Option<int> {
            public Slider(string label, Func<int, string> values, int min, int max, int value = -1) : base(label) {
                for (int i = min; i <= max; i++) {
                    Add(values(i), i, value == i);
                }
            }
        }

        public class Button : Item {
            public Action OnPressed;

            public Button(string label) {
                Label = label;
            }

            public Button Pressed(Action action) {
                OnPressed = action;
                return this;
            }

            public override void ConfirmPressed() => OnPressed?.Invoke();
        }
    }

    public static class TextMenuExt {
        public class SubMenu : TextMenu.Item {
            public List<TextMenu.Item> Items { get; } = new List<TextMenu.Item>();

            /// <summary>
            /// enterOnSelect is ignored, and confirming does nothing because ConfirmPressed is not
            /// overridden, unlike Everest's SubMenu, which opens its items on confirm.
            /// </summary>
            public SubMenu(string label, bool enterOnSelect) {
                Label = label;
            }

            public SubMenu Add(TextMenu.Item item) {
                Items.Add(item);
                return this;
            }
        }

        /// <summary>A row of pages; left and right turn the page and report its index.</summary>
        public class OptionSubMenu : TextMenu.Item {
            public List<Tuple<string, List<TextMenu.Item>>> Menus { get; } = new List<Tuple<string, List<TextMenu.Item>>>();
            public int MenuIndex;
            public Action<int> OnValueChange;

            public OptionSubMenu(string label) {
                Label = label;
            }

            public OptionSubMenu SetInitialSelection(int index) {
                MenuIndex = index;
                return this;
            }

            public OptionSubMenu Add(string label, List<TextMenu.Item> items) {
                Menus.Add(Tuple.Create(label, items));
                return this;
            }

            public OptionSubMenu Change(Action<int> action) {
                OnValueChange = action;
                return this;
            }

            public override string Value => MenuIndex < Menus.Count ? Menus[MenuIndex].Item1 : "";

            public override void LeftPressed() => Move(-1);

            public override void RightPressed() => Move(1);

            private void Move(int step) {
                int index = Math.Min(MenuIndex, Menus.Count - 1) + step;
                if (index >= 0 && index < Menus.Count) {
                    MenuIndex = index;
                    OnValueChange?.Invoke(index);
                }
            }
        }

        public class IntSlider : TextMenu.Item {
            public int Min, Max, Index;
            public Action<int> OnValueChange;

            public IntSlider(string label, int min, int max, int value = 0) {
                Label = label;
                Min = min;
                Max = max;
                Index = value;
            }

            public IntSlider Change(Action<int> action) {
                OnValueChange = action;
                return this;
            }

            public override string Value => Index.ToString();

            public override void LeftPressed() => Move(-1);

            public override void RightPressed() => Move(1);

            private void Move(int step) {
                if (Index + step >= Min && Index + step <= Max) {
                    Index += step;
                    OnValueChange?.Invoke(Index);
                }
            }
        }

        public class EaseInSubHeaderExt : TextMenu.Item {
            public Color TextColor = Color.White;
            public float HeightExtra;

            public EaseInSubHeaderExt(string title, bool initiallyVisible, TextMenu containingMenu) {
                Label = title;
                Visible = initiallyVisible;
            }
        }
    }
}
