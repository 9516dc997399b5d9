// Stand-in for the Coding4Fun phone toolkit: the toast, the round button and the byte comparison.
using System;
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls
{
    public class RoundButton : Button
    {
    }

    public class ToastPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }

        public void Show()
        {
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
