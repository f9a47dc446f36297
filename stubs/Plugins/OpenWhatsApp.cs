// Stand-in for Xamarin.Forms.OpenWhatsApp: says which chat was opened.
using System;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static void Open(string number, string message)
        {
            Console.WriteLine("[whatsapp] " + number + ": " + message);
        }
    }
}
