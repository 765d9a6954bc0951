// Stand-in for the phone and its renderer: starts the real App on the platform stand-in, prints
// the visible screen as numbered text lines and passes taps, typing and picks on to the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DebtCollectionApp;
using DebtCollectionApp.Utility;
using Plugin.FilePicker;
using Rg.Plugins.Popup.Services;
using Shiny;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// An exception that escaped the app: on a phone the app would crash.
    /// </summary>
    public class AppCrashException : Exception
    {
        public AppCrashException(Exception inner) : base(inner.Message, inner) { }
    }

    public class PhoneSession
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
        static readonly FieldInfo NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly MainLoop _loop = new MainLoop();
        readonly StringBuilder _output = new StringBuilder();
        readonly Queue<(string Text, Action<string> Answer)> _questions = new Queue<(string, Action<string>)>();
        readonly ConditionalWeakTable<object, Dictionary<object, object>> _itemViews = new ConditionalWeakTable<object, Dictionary<object, object>>();
        readonly List<Shown> _shown = new List<Shown>();
        List<Page> _visible = new List<Page>();
        Exception _crash;
        bool _layingOut;

        class Shown
        {
            public object Element;
            public object Owner;
            public string Kind;
            public string[] Keys;
        }

        class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        public bool QuestionPending => _questions.Count > 0;
        public Page VisiblePage => _visible.LastOrDefault();

        /// <summary>
        /// Plays the platform, creates the app and returns what the phone shows first.
        /// </summary>
        public string Start()
        {
            return Run(() =>
            {
                Device.PlatformServices = new PlatformServices(_loop);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<ILanguages, Languages>();
                Languages.Show = Print;
                CrossFilePicker.ChoosePath = () => Ask("? FILE", answer => answer);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                    Ask($"? ALERT \"{args.Title}\" \"{args.Message}\" [{string.Join("/", new[] { args.Accept, args.Cancel }.Where(b => b != null))}]",
                        answer => answer.Equals("ok", StringComparison.OrdinalIgnoreCase) || answer.Equals("yes", StringComparison.OrdinalIgnoreCase) || answer == args.Accept)
                    .ContinueWith(t => args.SetResult(t.Result), TaskScheduler.FromCurrentSynchronizationContext()));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                    Ask($"? CHOOSE \"{args.Title}\" [{string.Join("/", new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }).Where(b => b != null))}]", answer => answer)
                    .ContinueWith(t => args.SetResult(t.Result), TaskScheduler.FromCurrentSynchronizationContext()));
                while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
                ShinyHost.Init(new ShinyAppStartup());
                new App();
            });
        }

        /// <summary>
        /// One input line: the answer to the pending question, else a command. Returns what the
        /// phone printed after it.
        /// </summary>
        public string Send(string line)
        {
            if (_questions.Count > 0)
            {
                var question = _questions.Dequeue();
                return Run(() => question.Answer(line));
            }
            return Run(() => Command(line.TrimStart()));
        }

        string Run(Action action)
        {
            _output.Clear();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_loop);
            _loop.Thread = Thread.CurrentThread;
            try
            {
                Guard(action);
                Guard(() => UpdateVisible());
                Guard(Layout);
                while (_crash == null)
                {
                    if (_questions.Count > 0 && _loop.IsEmpty) break;
                    if (_loop.TryRunOne(Quiet))
                    {
                        Guard(() => UpdateVisible());
                        if (_loop.IsEmpty) Guard(Layout);
                        continue;
                    }
                    var changed = false;
                    Guard(() => changed = UpdateVisible());
                    if (!changed && _loop.IsEmpty && _questions.Count == 0)
                    {
                        PrintScreen();
                        Print(">");
                        break;
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            if (_crash != null) throw new AppCrashException(_crash);
            return _output.ToString();
        }

        void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { _crash = _crash ?? e; }
        }

        void Print(string line)
        {
            if (!_layingOut) _output.AppendLine(line);
        }

        /// <summary>
        /// Builds the shown list items (as a renderer would) so the ones coming into view report it.
        /// </summary>
        void Layout()
        {
            _layingOut = true;
            try { PrintScreen(); }
            finally { _layingOut = false; }
        }

        /// <summary>
        /// The phone is switched off: this session stops answering the app's questions.
        /// </summary>
        public void End()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        Task<T> Ask<T>(string text, Func<string, T> read)
        {
            var answer = new TaskCompletionSource<T>();
            _questions.Enqueue((text, line => answer.SetResult(read(line))));
            Print(text);
            return answer.Task;
        }

        #region Pages shown

        List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null) { chain.Add(popup); return chain; }
            var page = Application.Current?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null) page = modal;
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigation: page = navigation.CurrentPage; break;
                    case FlyoutPage flyout: page = flyout.IsPresented ? flyout.Flyout : flyout.Detail; break;
                    case TabbedPage tabbed: page = tabbed.CurrentPage; break;
                    default: page = null; break;
                }
            }
            return chain;
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer shown and Appearing to the ones now shown.
        /// </summary>
        bool UpdateVisible()
        {
            var chain = VisibleChain();
            if (chain.SequenceEqual(_visible)) return false;
            foreach (var page in chain) page.IsPlatformEnabled = true;
            foreach (var page in Enumerable.Reverse(_visible).Where(p => !chain.Contains(p))) page.SendDisappearing();
            var appearing = chain.Where(p => !_visible.Contains(p)).ToList();
            _visible = chain;
            foreach (var page in appearing) page.SendAppearing();
            return true;
        }

        #endregion

        #region Screen

        void PrintScreen()
        {
            _shown.Clear();
            var leaf = _visible.LastOrDefault();
            if (leaf == null) return;
            Print($"== {leaf.GetType().Name} \"{leaf.Title}\" ==");
            foreach (var page in _visible)
            {
                foreach (var item in page.ToolbarItems)
                    Show(item, null, "Toolbar", $"[{item.Text}]", 0, item.Text);
                if (page is TabbedPage tabbed)
                    foreach (var tab in tabbed.Children)
                        Show(tab, tabbed, "Tab", $"[{tab.Title}]{(tab == tabbed.CurrentPage ? " *" : "")}", 0, tab.Title);
            }
            if (leaf is ContentPage content && content.Content != null) Render(content.Content, 0);
        }

        void Show(object element, object owner, string kind, string text, int depth, params string[] keys)
        {
            _shown.Add(new Shown { Element = element, Owner = owner, Kind = kind, Keys = keys.Where(k => !string.IsNullOrEmpty(k)).ToArray() });
            Print($"{new string(' ', depth * 2)}{_shown.Count}. {kind} {text}");
        }

        string NameOf(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope scope && ((Dictionary<object, string>)NameScopeValues.GetValue(scope)).TryGetValue(element, out var name))
                    return name;
            }
            return null;
        }

        static string Glyph(ImageSource source) =>
            source is FontImageSource font ? "icon:" + string.Concat(font.Glyph.Select(c => ((int)c).ToString("x"))) : null;

        void Render(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var name = NameOf(element);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrEmpty(text)) Show(label, null, "Label", text, depth, name, text);
                    return;
                case Entry entry:
                    Show(entry, null, "Entry", $"{entry.Placeholder ?? name} = \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"", depth, name, entry.Placeholder);
                    return;
                case Editor editor:
                    Show(editor, null, "Editor", $"{editor.Placeholder ?? name} = \"{editor.Text}\"", depth, name, editor.Placeholder);
                    return;
                case Button button:
                    Show(button, null, "Button", $"[{(string.IsNullOrEmpty(button.Text) ? Glyph(button.ImageSource) : button.Text)}]{(button.IsEnabled ? "" : " (disabled)")}", depth, name, button.Text, Glyph(button.ImageSource));
                    return;
                case ImageButton imageButton:
                    Show(imageButton, null, "ImageButton", $"[{name ?? Glyph(imageButton.Source)}]", depth, name, Glyph(imageButton.Source));
                    return;
                case CheckBox checkBox:
                    Show(checkBox, null, "CheckBox", $"{name} {(checkBox.IsChecked ? "on" : "off")}", depth, name);
                    return;
                case Picker picker:
                    var items = string.Join(" ", picker.Items.Select((item, index) => $"{index}:{item}"));
                    Show(picker, null, "Picker", $"{picker.Title ?? name} = \"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}\" | {items}", depth, name, picker.Title);
                    return;
                case DatePicker datePicker:
                    Show(datePicker, null, "DatePicker", $"{name} = {datePicker.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}", depth, name);
                    return;
                case WebView webView:
                    Show(webView, null, "WebView", (webView.Source as UrlWebViewSource)?.Url, depth, name);
                    return;
                case ListView list:
                    RenderItems(list, list.ItemsSource, list.ItemTemplate, null, depth);
                    return;
                case CollectionView collection:
                    if (collection.Header is View header) Render(header, depth);
                    RenderItems(collection, collection.ItemsSource, collection.ItemTemplate, collection.EmptyView, depth);
                    return;
                case RefreshView refresh:
                    Show(refresh, null, "Refresh", "[pull to refresh]", depth, name, "refresh");
                    break;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Show(view, null, "Tap", $"[{Summary(view)}]", depth, name, Summary(view));
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Render(child, depth);
        }

        string Summary(Element element)
        {
            if (element is TextCell cell) return cell.Text;
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label label && !string.IsNullOrEmpty(label.Text)) texts.Add(label.Text);
                foreach (var child in ((IElementController)e).LogicalChildren) Collect(child);
            }
            Collect(element);
            return string.Join(" | ", texts);
        }

        void RenderItems(object owner, IEnumerable source, DataTemplate template, object emptyView, int depth)
        {
            var items = source?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (emptyView is View empty) Render(empty, depth);
                else if (emptyView is string emptyText) Show(emptyView, null, "Label", emptyText, depth, emptyText);
                return;
            }
            var views = _itemViews.GetValue(owner, o => new Dictionary<object, object>(new ByReference()));
            foreach (var item in items)
            {
                if (!views.TryGetValue(item, out var built))
                {
                    var itemTemplate = template is DataTemplateSelector selector ? selector.SelectTemplate(item, (BindableObject)owner) : template;
                    built = itemTemplate?.CreateContent();
                    if (built is BindableObject bindable) bindable.BindingContext = item;
                    if (built is Element builtElement) builtElement.Parent = (Element)owner;
                    views[item] = built;
                    // Each item's cell is built and reported as appearing the first time the list
                    // is printed, as if the whole list fit on the screen. A real list reports only
                    // cells that scroll into view, and reports them again each time they come
                    // back.
                    if (owner is ListView listView && built is Cell appearingCell) listView.SendCellAppearing(appearingCell);
                }
                var summary = built is Element e ? Summary(e) : item?.ToString();
                Show(item, owner, "Item", summary, depth, summary);
                var itemView = built is ViewCell viewCell ? viewCell.View : built as View;
                if (itemView != null)
                    foreach (var child in ((IElementController)itemView).LogicalChildren.ToList().DefaultIfEmpty(itemView).Distinct())
                        Render(child, depth + 1);
            }
        }

        #endregion

        #region Commands

        void Command(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var verb = parts[0];
            var rest = parts.Length > 1 ? parts[1] : "";
            switch (verb)
            {
                case "tap": Tap(Find(rest, "Button", "ImageButton", "Toolbar", "Tab", "Tap", "CheckBox", "Item", "Refresh")); break;
                case "type": TypeText(rest); break;
                case "pick": PickValue(rest); break;
                case "back": Back(); break;
                case "menu": Menu(); break;
                case "": break;
                default: Print($"! unknown command {verb}"); break;
            }
        }

        Shown Find(string target, params string[] kinds)
        {
            target = target.Trim();
            var candidates = _shown.Where(s => kinds.Contains(s.Kind) && !(s.Owner is SelectableItemsView items && items.SelectionMode == SelectionMode.None)).ToList();
            if (int.TryParse(target, out var number) && number >= 1 && number <= _shown.Count)
                return _shown[number - 1];
            return candidates.FirstOrDefault(s => s.Keys.Contains(target))
                ?? candidates.FirstOrDefault(s => s.Keys.Any(k => k.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        (Shown Target, string Value) FindWithValue(string rest, params string[] kinds)
        {
            var words = rest.Split(' ');
            for (int i = words.Length - 1; i >= 1; i--)
            {
                var target = Find(string.Join(" ", words.Take(i)), kinds);
                if (target != null) return (target, string.Join(" ", words.Skip(i)));
            }
            return (null, null);
        }

        void Tap(Shown shown)
        {
            if (shown == null) { Print("! nothing to tap there"); return; }
            switch (shown.Element)
            {
                case Button button when !button.IsEnabled: Print("! disabled"); break;
                // Only Clicked is raised here; the Pressed and Released events that a real touch
                // on a button also raises never fire.
                case Button button: ((IButtonController)button).SendClicked(); break;
                case ImageButton imageButton: ((IButtonController)imageButton).SendClicked(); break;
                case ToolbarItem toolbarItem: ((IMenuItemController)toolbarItem).Activate(); break;
                case Page tab: ((TabbedPage)shown.Owner).CurrentPage = tab; break;
                case CheckBox checkBox: checkBox.IsChecked = !checkBox.IsChecked; break;
                case RefreshView refresh: refresh.IsRefreshing = true; break;
                case View view when shown.Kind == "Tap":
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    break;
                default:
                    if (shown.Owner is ListView list) list.SelectedItem = shown.Element;
                    else if (shown.Owner is SelectableItemsView collection) collection.SelectedItem = shown.Element;
                    else Print("! nothing to tap there");
                    break;
            }
        }

        void TypeText(string rest)
        {
            var (target, text) = FindWithValue(rest, "Entry", "Editor");
            switch (target?.Element)
            {
                // Completed is raised after every type command here, while on a phone it is raised
                // only when the user presses the keyboard's return key.
                case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                case Editor editor: editor.Text = text; break;
                default: Print("! nothing to type into there"); break;
            }
        }

        void PickValue(string rest)
        {
            var (target, value) = FindWithValue(rest, "Picker", "DatePicker");
            switch (target?.Element)
            {
                case Picker picker:
                    picker.SelectedIndex = int.TryParse(value, out var index) ? index : picker.Items.IndexOf(value);
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.ParseExact(value, "yyyy/MM/dd", CultureInfo.InvariantCulture);
                    break;
                default: Print("! nothing to pick there"); break;
            }
        }

        /// <summary>
        /// Pops directly without calling the page's OnBackButtonPressed. A phone's back button
        /// would call that first, and it can cancel the pop.
        /// </summary>
        void Back()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0) { PopupNavigation.Instance.PopAsync(); return; }
            var root = Application.Current.MainPage;
            if (root.Navigation.ModalStack.Count > 0) { root.Navigation.PopModalAsync(); return; }
            var navigation = Enumerable.Reverse(_visible).OfType<NavigationPage>().FirstOrDefault(n => n.Navigation.NavigationStack.Count > 1);
            if (navigation != null) navigation.PopAsync();
            else Print("! nothing to go back to");
        }

        void Menu()
        {
            var flyout = _visible.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout != null) flyout.IsPresented = true;
            else Print("! no menu here");
        }

        #endregion
    }
}
