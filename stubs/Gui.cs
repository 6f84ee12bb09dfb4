// Stand-in for the game's modding API: dialogs (Vintagestory.API.Client). No drawing: a composer keeps
// its elements by key, each keeps its value and calls its handler when the host clicks or sets it.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Vintagestory.API.Client
{
    public class GuiElement
    {
        public string Value = "";
        public string[] Choices;
        public Action<string> OnSet;
        public Func<bool> OnClick;

        public virtual void Set(string value)
        {
            if (OnSet == null || Choices != null && !Choices.Contains(value)) throw new ArgumentException($"cannot set this element to {value}");
            OnSet(value);
            Value = value;
        }

        public virtual void Click()
        {
            if (OnClick == null) throw new ArgumentException("cannot click this element");
            OnClick();
        }
    }

    public class GuiComposer
    {
        public readonly string DialogName;
        public readonly List<(string Key, GuiElement Element)> Elements = new List<(string, GuiElement)>();

        public GuiComposer(string dialogName) { DialogName = dialogName; }

        public GuiElement this[string key] => Elements.FirstOrDefault(e => e.Key == key).Element ?? throw new ArgumentException($"no element {key}");

        public GuiComposer AddElement(string key, GuiElement element) { Elements.Add((key, element)); return this; }
        public GuiComposer AddTextInput(string key, Action<string> onTextChanged) => AddElement(key, new GuiElement { OnSet = onTextChanged });
        public GuiComposer AddButton(string key, string text, Func<bool> onClick) => AddElement(key, new GuiElement { Value = text, OnClick = onClick });

        public GuiComposer AddDropDown(string key, string[] values, int selectedIndex, Action<string> onSelectionChanged) =>
            AddElement(key, new GuiElement { Choices = values, Value = values[selectedIndex], OnSet = onSelectionChanged });
    }

    public abstract class GuiDialog : IDisposable
    {
        protected ICoreClientAPI capi;
        public GuiComposer SingleComposer;
        public bool IsOpened { get; private set; }

        protected GuiDialog(ICoreClientAPI capi) { this.capi = capi; }

        /// <summary>
        /// Opening only marks the dialog and lists it with the client; nothing is composed or
        /// drawn, unlike the game's dialog, which renders its composers.
        /// </summary>
        public virtual bool TryOpen()
        {
            IsOpened = true;
            ((GameSide)capi).Dialogs.Add(this);
            return true;
        }

        public virtual bool TryClose()
        {
            if (!IsOpened) return false;
            IsOpened = false;
            ((GameSide)capi).Dialogs.Remove(this);
            return true;
        }
        public virtual void Dispose() => TryClose();
    }
}
