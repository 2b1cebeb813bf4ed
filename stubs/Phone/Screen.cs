// Stand-in for the phone's screen and touch: prints what the app shows and does to its views what a
// user's touch does (see README for the commands).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace ZipaTenant.Phone
{
    public class Screen
    {
        readonly App app;

        public Screen(App app)
        {
            this.app = app;
        }

        /// <summary>The pages from the app's main page to the one on top, navigation and tab pages among them.</summary>
        List<Page> Chain()
        {
            List<Page> pages = new List<Page>();
            for (Page page = app.MainPage; page != null; page = page is NavigationPage nav ? nav.CurrentPage : (page as TabbedPage)?.CurrentPage)
            {
                pages.Add(page);
            }
            return pages;
        }

        public List<Page> Pages() => Chain().Where(p => !(p is NavigationPage)).ToList();

        public Page Top => Pages().LastOrDefault();

        /// <summary>The views that the page on top shows, in order, hidden ones left out.</summary>
        public List<View> Views() => Walk(Top).ToList();

        static IEnumerable<View> Walk(Element element)
        {
            foreach (Element child in element.LogicalChildren.ToList())
            {
                if (child is View view && view.IsVisible)
                {
                    yield return view;
                    if (!(view is ListView))
                    {
                        foreach (View inner in Walk(view))
                        {
                            yield return inner;
                        }
                    }
                }
            }
        }

        /// <summary>The name a view has in its page's XAML, or null.</summary>
        string NameOf(View view)
        {
            return Top.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(f => ReferenceEquals(f.GetValue(Top), view))?.Name;
        }

        static List<Cell> Rows(ListView list) => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Cell>().ToList();

        public string Render()
        {
            StringBuilder text = new StringBuilder();
            foreach (Page page in Pages())
            {
                text.AppendLine("== " + page.Title + string.Concat(page.ToolbarItems.Select(t => "  [" + t.Text + "]")));
                if (page is TabbedPage tabs)
                {
                    text.AppendLine("   tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "*" + t.Title + "*" : t.Title)));
                }
            }
            foreach (View view in Views())
            {
                string name = NameOf(view);
                if (view is Entry entry)
                {
                    string value = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    text.AppendLine("entry " + name + " (" + entry.Placeholder + "): " + value);
                }
                else if (view is Switch sw)
                {
                    text.AppendLine("switch " + name + ": " + (sw.IsToggled ? "on" : "off"));
                }
                else if (view is Button button)
                {
                    text.AppendLine("button: " + button.Text);
                }
                else if (view is Label label)
                {
                    text.AppendLine("label: " + label.Text);
                }
                else if (view is ListView list)
                {
                    List<Cell> rows = Rows(list);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        text.AppendLine("  " + (i + 1) + ". " + Row(rows[i]));
                    }
                }
            }
            return text.ToString();
        }

        static string Row(Cell cell)
        {
            if (cell is TextCell textCell)
            {
                return textCell.Text;
            }
            List<View> views = Walk(((ViewCell)cell).View).ToList();
            return string.Join("  ", views.Select(v => v is Label l ? l.Text
                : v is Switch s ? (s.IsToggled ? "[on]" : "[off]")
                : v is Slider slider ? "[" + slider.Value + "]" : null).Where(s => s != null));
        }

        /// <summary>Does one typed command; returns what went wrong, or null.</summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.FirstOrDefault() ?? "";
            string arg = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            bool isRow = int.TryParse(arg, out int row);
            switch (command)
            {
                case "type" when arg != null:
                    // Puts the whole text in at once, giving one TextChanged and none of the
                    // Focused or Unfocused events that touching and leaving a field on a phone
                    // raises.
                    return Named<Entry>(arg, entry => entry.Text = rest ?? "");
                case "toggle" when isRow:
                    return InRow<Switch>(row, sw => sw.IsToggled = !sw.IsToggled);
                case "toggle" when arg != null:
                    return Named<Switch>(arg, sw => sw.IsToggled = !sw.IsToggled);
                case "slide" when isRow && double.TryParse(rest, out double value):
                    // Sets the value in one step, without the DragStarted and DragCompleted events
                    // that a finger dragging a slider on a phone raises.
                    return InRow<Slider>(row, slider => slider.Value = value);
                case "tap" when isRow:
                    ListView tapped = Views().OfType<ListView>().FirstOrDefault();
                    if (tapped == null || row < 1 || row > Rows(tapped).Count)
                    {
                        return "no row " + row + " on the screen";
                    }
                    tapped.NotifyRowTapped(row - 1, Rows(tapped)[row - 1]);
                    return null;
                case "tap" when arg != null:
                    string label = line.Trim().Substring(4).Trim();
                    Button button = Views().OfType<Button>().FirstOrDefault(b => b.Text == label);
                    ToolbarItem item = Pages().SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == label);
                    // A tap here raises only Clicked, whereas touching a button on a phone also
                    // raises its Pressed and Released events.
                    if (button != null)
                    {
                        ((IButtonController)button).SendClicked();
                    }
                    else if (item != null)
                    {
                        ((IMenuItemController)item).Activate();
                    }
                    return button == null && item == null ? "no button " + label + " on the screen" : null;
                case "pull":
                    ListView pulled = Views().OfType<ListView>().FirstOrDefault();
                    pulled?.BeginRefresh();
                    return pulled == null ? "no list on the screen" : null;
                case "tab" when arg != null:
                    string title = line.Trim().Substring(4).Trim();
                    TabbedPage tabs = Pages().OfType<TabbedPage>().LastOrDefault();
                    Page tab = tabs?.Children.FirstOrDefault(t => t.Title == title);
                    if (tab == null)
                    {
                        return "no tab " + title + " on the screen";
                    }
                    tabs.CurrentPage = tab;
                    return null;
                case "back":
                    NavigationPage nav = Chain().OfType<NavigationPage>().LastOrDefault(n => n.Navigation.NavigationStack.Count > 1);
                    // Pops the stack directly, without first asking the page through
                    // OnBackButtonPressed as Android's back button does, so a page that overrides
                    // it to stay open is left anyway.
                    nav?.PopAsync();
                    return nav == null ? "nothing to go back to" : null;
                case "open" when arg != null:
                    string path = line.Trim().Substring(5).Trim();
                    if (!File.Exists(path))
                    {
                        return "no file " + path;
                    }
                    app.IncomingFile = new IncomingFile { Name = Path.GetFileName(path), Content = File.ReadAllText(path) };
                    return null;
                case "sleep":
                    app.SendSleep();
                    return null;
                case "resume":
                    app.SendResume();
                    return null;
                case "wait" when double.TryParse(arg, out double seconds):
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return null;
            }
            return "unknown command: " + line;
        }

        string Named<T>(string name, Action<T> act) where T : View
        {
            T view = Views().OfType<T>().FirstOrDefault(v => NameOf(v) == name);
            if (view != null)
            {
                act(view);
            }
            return view == null ? "no " + typeof(T).Name.ToLower() + " " + name + " on the screen" : null;
        }

        string InRow<T>(int row, Action<T> act) where T : View
        {
            ListView list = Views().OfType<ListView>().FirstOrDefault();
            List<Cell> rows = list == null ? new List<Cell>() : Rows(list);
            T view = row >= 1 && row <= rows.Count && rows[row - 1] is ViewCell cell ? Walk(cell.View).OfType<T>().FirstOrDefault() : null;
            if (view != null)
            {
                act(view);
            }
            return view == null ? "no " + typeof(T).Name.ToLower() + " in row " + row : null;
        }
    }
}
