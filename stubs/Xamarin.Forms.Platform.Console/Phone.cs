// Stands in for the phone and the Xamarin.Forms renderer: hosts the app (launch, relaunch, close),
// tracks the page on screen (Appearing/Disappearing, platform-enabled pages), shows alerts, the
// status bar and overlays, prints the screen and reads the commands a person would give the phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    /// <summary>A push notification as it reaches the phone. UserIds is null when it is for everyone.</summary>
    public sealed class PushMessage
    {
        public IReadOnlyList<long> UserIds { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public static partial class Phone
    {
        sealed class Dialog
        {
            public AlertArguments Alert;
        }

        sealed class Notification
        {
            public string Id, Title, Text;
        }

        static readonly object subscriber = new object();
        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<Notification> shade = new List<Notification>();
        static readonly List<Func<string>> overlays = new List<Func<string>>();
        static Func<string, Application> launcher;
        static Application app;
        static List<Page> shown = new List<Page>();
        static bool checking;
        static bool quitting;

        /// <summary>A push notification reached the phone (the platform head's push receiver subscribes).</summary>
        public static event Action<PushMessage> PushReceived;

        static TextWriter Out => System.Console.Out;
        static bool Closed => app == null;

        /// <summary>Something the phone itself says (dialer opened, store page...).</summary>
        public static void Say(string text) => Out.WriteLine("[device] " + text);

        /// <summary>Puts a notification in the phone's status bar; `open ID` taps it.</summary>
        public static void Notify(string id, string title, string text)
        {
            shade.Add(new Notification { Id = id, Title = title, Text = text });
            Say("notification " + id + ": " + title);
        }

        /// <summary>Something drawn over the app (e.g. a loading dialog): a line while it is up, else null.</summary>
        public static void AddOverlay(Func<string> overlay) => overlays.Add(overlay);

        /// <summary>
        /// Starts the app (launcher(notificationId), as the head's activity would), prints its screen, then
        /// reads commands from standard input until `quit` or the end of input, and exits.
        /// </summary>
        public static void Run(Func<string, Application> appLauncher, string notificationId = null)
        {
            Forms.Init();
            var loop = MainLoop.Instance;
            loop.AfterWork = CheckScreen;
            loop.Crashed = e => Out.WriteLine("[crash] " + Describe(e));
            // Alerts are only queued here and printed with the screen, where Android shows each as
            // a native dialog.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => dialogs.Add(new Dialog { Alert = a }));
            launcher = appLauncher;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                Out.WriteLine("[crash] on a background thread, the app dies: " + Describe(e.ExceptionObject as Exception ?? new Exception("" + e.ExceptionObject)));
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) => e.SetObserved();

            loop.RunNow(() => Launch(notificationId));
            Settle();
            Print();

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = System.Console.In.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();

            while (!quitting)
            {
                string command = null;
                loop.RunUntil(() => commands.TryTake(out command) || commands.IsCompleted);
                if (command == null)
                    break;
                command = command.Trim();
                if (command.Length == 0 || command.StartsWith("#"))
                    continue;
                Out.WriteLine();
                Out.WriteLine("> " + command);
                loop.RunNow(() => Execute(command));
                if (quitting)
                    break;
                Settle();
                Print();
            }
            if (!Closed)
                loop.RunNow(Close);
            Out.Flush();
            Environment.Exit(0);
        }

        static void Settle() => MainLoop.Instance.RunUntilIdle(quietMs: 400, maxMs: 15000);

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            var frames = (e.StackTrace ?? "").Split('\n').Select(f => f.Trim()).Where(f => f.Length > 0).Take(4);
            return e.GetType().FullName + ": " + e.Message + string.Concat(frames.Select(f => "\n    " + f));
        }

        // ---- the app's life ----

        static void Launch(string notificationId)
        {
            if (!Closed)
                Close();
            dialogs.Clear();
            shown = new List<Page>();
            var started = launcher(notificationId);
            app = started ?? throw new InvalidOperationException("the launcher gave no app");
            app.SendStart();
        }

        static void Close()
        {
            var closing = app;
            app = null;
            for (int i = shown.Count - 1; i >= 0; i--)
                Safely(shown[i].SendDisappearing);
            shown = new List<Page>();
            dialogs.Clear();
            closing.SendSleep();
        }

        static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Out.WriteLine("[crash] " + Describe(e));
            }
        }

        /// <summary>The pages on screen, outermost first: the top modal page, else MainPage, and what they show.</summary>
        static List<Page> Chain()
        {
            var chain = new List<Page>();
            var main = app?.MainPage;
            if (main == null)
                return chain;
            var modals = main.Navigation.ModalStack;
            for (Page page = modals.Count > 0 ? modals[modals.Count - 1] : main; page != null;)
            {
                chain.Add(page);
                page = page is FlyoutPage flyout ? flyout.Detail
                    : page is NavigationPage nav ? nav.CurrentPage
                    : null;
            }
            return chain;
        }

        static FlyoutPage Flyout => app?.MainPage as FlyoutPage;

        static bool MenuOpen => Flyout != null && Flyout.IsPresented && Flyout.Flyout != null && Flyout.Flyout.IsVisible;

        /// <summary>The page whose content is on screen.</summary>
        static Page Top
        {
            get
            {
                var chain = Chain();
                if (chain.Count == 0)
                    return null;
                if (chain[0] == app.MainPage && MenuOpen)
                    return Flyout.Flyout;
                return chain[chain.Count - 1];
            }
        }

        static void Enable(Page page)
        {
            // Set by reflection here for the pages on screen, where on Android the renderer sets
            // it as it builds each page's native view.
            if (page != null && !(bool)platformEnabled.GetValue(page))
                platformEnabled.SetValue(page, true);
        }

        /// <summary>After each piece of work: the pages that left the screen disappear, the new ones appear.</summary>
        static void CheckScreen()
        {
            if (checking || Closed)
                return;
            checking = true;
            try
            {
                for (int round = 0; round < 10 && !Closed; round++)
                {
                    var chain = Chain();
                    Enable(app.MainPage);
                    if (Flyout != null)
                        Enable(Flyout.Flyout);
                    if (chain.SequenceEqual(shown))
                        break;
                    var old = shown;
                    shown = chain;
                    for (int i = old.Count - 1; i >= 0; i--)
                        if (!chain.Contains(old[i]))
                            Safely(old[i].SendDisappearing);
                    foreach (var page in chain)
                        Enable(page);
                    foreach (var page in chain)
                        if (!old.Contains(page))
                            Safely(page.SendAppearing);
                }
            }
            finally
            {
                checking = false;
            }
        }

        // ---- the screen ----

        static Screen ReadTop() => Top is Page page ? ScreenReader.Read(page) : new Screen();

        static void Print()
        {
            if (Closed)
            {
                Out.WriteLine("== (phone home screen: the app is closed) ==");
                PrintStatus();
                Out.WriteLine("== end ==");
                return;
            }
            var top = Top;
            string where = top == null ? "" : top == Flyout?.Flyout ? " (menu)" : app.MainPage.Navigation.ModalStack.Contains(top) || top.Parent is NavigationPage n && app.MainPage.Navigation.ModalStack.Contains(n) ? " (modal)" : "";
            Out.WriteLine("== " + (top == null ? "(no page)" : top.GetType().Name) + (string.IsNullOrEmpty(top?.Title) ? "" : " \"" + top.Title + "\"") + where + " ==");
            PrintStatus();
            foreach (var line in ReadTop().Lines)
                Out.WriteLine(line);
            if (dialogs.Count > 0)
            {
                var d = dialogs[dialogs.Count - 1];
                if (d.Alert != null)
                    Out.WriteLine("alert \"" + d.Alert.Title + "\": " + d.Alert.Message + " (" + (d.Alert.Accept != null ? "accept: " + d.Alert.Accept + " | cancel: " + d.Alert.Cancel : "accept: " + d.Alert.Cancel) + ")");
                if (dialogs.Count > 1)
                    Out.WriteLine("(" + (dialogs.Count - 1) + " more alerts behind it)");
            }
            foreach (var overlay in overlays)
            {
                string line = null;
                try { line = overlay(); } catch { }
                if (line != null)
                    Out.WriteLine(line);
            }
            Out.WriteLine("== end ==");
        }

        static void PrintStatus()
        {
            if (Environment.GetEnvironmentVariable("GALDERIX_OFFLINE") == "1")
                Out.WriteLine("status: network off");
            foreach (var n in shade)
                Out.WriteLine("status: notification " + n.Id + ": " + n.Title + " | " + n.Text);
        }
    }
}
