// Stand-in for the Coding4Fun phone toolkit: the toast, the round button and the byte comparison.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls
{
    public class RoundButton : Button
    {
    }

    // Records and prints each toast that it shows.
    public class ToastPrompt
    {
        public static readonly List<ToastPrompt> Shown = new List<ToastPrompt>();

        public string Title { get; set; }
        public string Message { get; set; }

        public void Show()
        {
            Shown.Add(this);
            Console.WriteLine("[toast] {0} {1}", Title, Message);
        }
    }
}

namespace Coding4Fun.Phone.Controls.Data
{
    public static class Memory
    {
        // True when both arrays hold the same bytes.
        public static bool Compare(byte[] first, byte[] second)
        {
            return first.AsSpan().SequenceEqual(second);
        }
    }
}
