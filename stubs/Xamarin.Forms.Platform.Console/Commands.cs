// Stands in for the phone and the Xamarin.Forms renderer: the touches, keys and system events a
// person gives the phone, one command a line (see Help).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Platform.Console
{
    public static partial class Phone
    {
        public const string Help =
@"show | menu                     screen again | the side menu
type NAME TEXT                  text of an Entry or Editor
tap NAME                        a Button, or a view with a tap gesture (title icon, bell, home tiles)
toggle NAME | pick NAME N | date NAME dd/MM/yyyy
select NAME N                   row N of a ListView or CollectionView (the menu's too)
back                            the phone's back button
accept | cancel                 a button of the alert on top
network on|off | store VERSION  the phone's connection | the version the store lists
push IDS TITLE | TEXT           a push arrives (IDS: member ids, comma-separated, or *)
open ID | restart               tap notification ID | close and reopen the app (memory kept)
wait SECONDS | quit | help
NAME is an element's x:Name or the [n] printed beside it.";

        static void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "show": return;
                case "help": Out.WriteLine(Help); return;
                case "quit": quitting = true; return;
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) && seconds >= 0)
                        MainLoop.Instance.RunFor(TimeSpan.FromSeconds(seconds));
                    else
                        Say("usage: wait SECONDS");
                    return;
                case "network":
                    if (rest != "on" && rest != "off")
                        Say("usage: network on|off");
                    else
                    {
                        Environment.SetEnvironmentVariable("GALDERIX_OFFLINE", rest == "off" ? "1" : null);
                        Say("network " + rest);
                    }
                    return;
                case "store":
                    if (rest.Length == 0)
                        Say("usage: store VERSION");
                    else
                    {
                        Environment.SetEnvironmentVariable("GALDERIX_STORE_VERSION", rest);
                        Say("the store lists version " + rest);
                    }
                    return;
                case "push": Push(rest); return;
                case "restart": Launch(null); return;
                case "open":
                    if (rest.Length == 0)
                        Say("usage: open ID");
                    else
                    {
                        shade.RemoveAll(n => n.Id == rest);
                        Launch(rest);
                    }
                    return;
            }
            if (Closed)
                Say("the app is closed: open ID or restart");
            else if (verb == "accept" || verb == "cancel")
                Answer(verb == "accept");
            else if (verb == "back")
                Back();
            else if (dialogs.Count > 0 && new[] { "menu", "type", "tap", "toggle", "pick", "date", "select" }.Contains(verb))
                Say("an alert is open: accept or cancel it first");
            else switch (verb)
            {
                case "menu":
                    if (Flyout?.Flyout == null || !Flyout.Flyout.IsVisible)
                        Say("the app shows no side menu here");
                    else if (app.MainPage.Navigation.ModalStack.Count > 0)
                        Say("a modal page covers the side menu");
                    else
                        Flyout.IsPresented = true;
                    return;
                case "type": Touch(rest, false, TypeText); return;
                case "tap": Touch(rest, false, Tap); return;
                case "toggle": Touch(rest, false, Toggle); return;
                case "pick": Touch(rest, true, Pick); return;
                case "date": Touch(rest, true, SetDate); return;
                case "select": Touch(rest, true, Select); return;
                default: Say("unknown command '" + verb + "'; commands:\n" + Help); return;
            }
        }

        /// <summary>Finds NAME on the screen (or in the side menu) and hands it and the rest of the line on.</summary>
        static void Touch(string rest, bool needsArgument, Action<ScreenItem, string> action)
        {
            var words = rest.Split(new[] { ' ' }, 2);
            string name = words[0], argument = words.Length > 1 ? words[1].Trim() : "";
            if (name.Length == 0 || needsArgument && argument.Length == 0)
            {
                Say("usage:\n" + Help);
                return;
            }
            var item = ReadTop().Find(name);
            if (item == null && !MenuOpen && Flyout?.Flyout is Page menu && menu.IsVisible && app.MainPage.Navigation.ModalStack.Count == 0)
                item = ScreenReader.Read(menu).Find(name);
            if (item == null)
                Say("no element '" + name + "' on this screen");
            else if (item.Element is VisualElement visual && !visual.IsEnabled)
                Say(item + " is disabled");
            else
                action(item, argument);
        }

        static void Wrong(ScreenItem item, string verb) => Say("can't " + verb + " " + item + " (it is a " + item.Kind + ")");

        static void TypeText(ScreenItem item, string text)
        {
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
                text = text.Substring(1, text.Length - 2);
            if (!(item.Element is InputView input))
                Wrong(item, "type into");
            else
            {
                // The whole text arrives in one change, with focus set just before it and cleared
                // just after, so TextChanged fires once. On a phone, the Xamarin.Forms renderer
                // updates Text at each keystroke, and the field keeps focus until the person moves
                // on.
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                input.Text = text;
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }

        static void Tap(ScreenItem item, string _)
        {
            switch (item.Element)
            {
                case IButtonController button: // Button
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                // Every tap recognizer on the view fires on one tap here, whatever its
                // NumberOfTapsRequired. In Xamarin.Forms on a phone, a recognizer that needs two
                // taps fires only on a double tap.
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return;
                default:
                    Wrong(item, "tap");
                    return;
            }
        }

        static void Toggle(ScreenItem item, string _)
        {
            if (item.Element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else
                Wrong(item, "toggle");
        }

        static void Pick(ScreenItem item, string choice)
        {
            if (!(item.Element is Picker picker))
            {
                Wrong(item, "pick in");
                return;
            }
            int index = int.TryParse(choice, out int n) ? n - 1
                : picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= picker.Items.Count)
                Say(item + " has no item '" + choice + "' (items 1-" + picker.Items.Count + ")");
            else
                picker.SelectedIndex = index;
        }

        static void SetDate(ScreenItem item, string text)
        {
            if (!(item.Element is DatePicker picker))
                Wrong(item, "set a date in");
            else if (!DateTime.TryParseExact(text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                Say("usage: date NAME dd/MM/yyyy");
            else if (date < picker.MinimumDate || date > picker.MaximumDate)
                Say("the date picker allows " + picker.MinimumDate.ToString("dd/MM/yyyy") + " to " + picker.MaximumDate.ToString("dd/MM/yyyy"));
            else
                picker.Date = date;
        }

        static void Select(ScreenItem item, string row)
        {
            if (!int.TryParse(row, out int number) || number < 1)
            {
                Say("usage: select NAME N (rows from 1)");
                return;
            }
            int index = number - 1;
            if (item.Element is ListView list)
            {
                if (index < list.TemplatedItems.Count)
                    list.NotifyRowTapped(index, list.TemplatedItems[index]);
                else
                    Say(item + " has no row " + number);
                return;
            }
            if (!(item.Element is ItemsView view))
            {
                Wrong(item, "select a row of");
                return;
            }
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (index >= items.Count)
                Say(item + " has no row " + number);
            else if (view is SelectableItemsView selectable && selectable.SelectionMode == SelectionMode.Single)
                selectable.SelectedItem = items[index];
            else
                Say(item + " rows can't be selected");
        }

        static void Answer(bool accept)
        {
            if (dialogs.Count == 0)
            {
                Say("no alert is open");
                return;
            }
            var d = dialogs[dialogs.Count - 1];
            dialogs.Remove(d);
            if (d.Alert != null)
                d.Alert.SetResult(accept && d.Alert.Accept != null); // a one-button alert answers false, as on a phone
        }

        /// <summary>The hardware back button, as Android hands it to Xamarin.Forms.</summary>
        static void Back()
        {
            var modals = app.MainPage.Navigation.ModalStack;
            if (dialogs.Count > 0)
                Answer(false); // an open alert is cancelled
            else if (modals.Count == 0 && MenuOpen)
                Flyout.IsPresented = false; // the drawer takes the back key first
            else if (!(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage).SendBackButtonPressed())
            {
                Say("back left the app: it is closed (open ID or restart)");
                Close();
            }
        }

        static void Push(string rest)
        {
            var words = rest.Split(new[] { ' ' }, 2);
            var message = words.Length > 1 ? words[1].Split(new[] { '|' }, 2) : new string[0];
            var ids = words[0] == "*" ? null : words[0].Split(',').Select(id => long.TryParse(id, out long v) ? v : -1).ToList();
            if (message.Length < 2 || ids != null && ids.Any(id => id < 0))
                Say("usage: push IDS TITLE | TEXT (IDS: member ids, comma-separated, or *)");
            else if (PushReceived == null)
                Say("push not delivered: this phone is not registered for pushes");
            else
                PushReceived(new PushMessage { UserIds = ids, Title = message[0].Trim(), Text = message[1].Trim() });
        }
    }
}
