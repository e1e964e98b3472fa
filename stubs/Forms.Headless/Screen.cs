// Stand-in for the phone's screen and touch under Xamarin.Forms (what the renderers let a user see and do); no renderer.
// Finds elements of the page on screen and acts on them as a finger would, on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Forms.Headless
{
    /// <summary>
    /// The page on screen (HeadlessPlatform.CurrentPage) as a user meets it. Every member runs on the main loop and
    /// waits for it; predicates run there too. Finding skips hidden elements (IsVisible false, or inside a hidden one);
    /// acting on an element throws InvalidOperationException when a user could not reach it (not on the current page,
    /// hidden, or disabled).
    /// </summary>
    public static class Screen
    {
        /// <summary>The current page (see HeadlessPlatform.CurrentPage).</summary>
        public static Page Page => HeadlessPlatform.CurrentPage;

        /// <summary>The shown elements of type T on the current page (ListView rows included), in tree order.</summary>
        public static IReadOnlyList<T> FindAll<T>(Func<T, bool> predicate = null) where T : Element =>
            HeadlessPlatform.Invoke(() => OnPage().OfType<T>().Where(e => predicate == null || predicate(e)).ToList());

        /// <summary>The first shown element of type T on the current page that matches, or null.</summary>
        public static T Find<T>(Func<T, bool> predicate = null) where T : Element =>
            HeadlessPlatform.Invoke(() => OnPage().OfType<T>().FirstOrDefault(e => predicate == null || predicate(e)));

        /// <summary>
        /// The element with this x:Name on the current page, looked up in the page's name scope and in those of the
        /// XAML views inside it; null when none. Hidden elements are found too.
        /// </summary>
        public static T FindByName<T>(string name) where T : Element =>
            HeadlessPlatform.Invoke(() =>
            {
                foreach (var element in Walk(HeadlessPlatform.Leaf(HeadlessPlatform.Application?.MainPage), false))
                {
                    if (NameScope.GetNameScope(element)?.FindByName(name) is T found)
                        return found;
                }
                return null;
            });

        /// <summary>
        /// The shown Label (its Text or its spans), Button, TextCell or ToolbarItem whose text is this one; failing
        /// that, the first whose text contains it; null when none.
        /// </summary>
        public static Element FindByText(string text) =>
            HeadlessPlatform.Invoke(() =>
            {
                var candidates = OnPage().Where(e => TextOf(e) != null).ToList();
                return candidates.FirstOrDefault(e => TextOf(e) == text)
                    ?? candidates.FirstOrDefault(e => TextOf(e).Contains(text));
            });

        /// <summary>The shown Image, ImageButton or Button whose image is this file name (e.g. "icone_app_menu.png"), or null.</summary>
        public static VisualElement FindByImage(string file) =>
            HeadlessPlatform.Invoke(() => OnPage().OfType<VisualElement>().FirstOrDefault(e => ImageOf(e) == file));

        /// <summary>The texts of the shown Labels, Buttons, TextCells and ToolbarItems of the current page, in tree order.</summary>
        public static IReadOnlyList<string> Texts() =>
            HeadlessPlatform.Invoke(() => OnPage()
                .Select(TextOf)
                .Where(t => !string.IsNullOrEmpty(t))
                .ToList());

        /// <summary>
        /// Taps the element: a Button or ImageButton is clicked, a ToolbarItem activated; otherwise the tap goes to the
        /// nearest of the element and its parents that takes taps (its tap gestures, or the ListView row it is in).
        /// </summary>
        public static void Tap(Element element) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(element);
                for (var e = element; e != null && !(e is Page); e = e.Parent)
                {
                    switch (e)
                    {
                        case Button button:
                            EnsureEnabled(button);
                            button.SendClicked();
                            return;
                        case ImageButton imageButton:
                            EnsureEnabled(imageButton);
                            imageButton.SendClicked();
                            return;
                        case MenuItem menuItem:
                            if (!menuItem.IsEnabled)
                                throw new InvalidOperationException($"{Describe(menuItem)} is disabled.");
                            ((IMenuItemController)menuItem).Activate();
                            return;
                        case Cell cell when cell.Parent is ListView list:
                            TapRow(list, cell);
                            return;
                        case View view:
                            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList();
                            if (taps.Count > 0)
                            {
                                EnsureEnabled(view);
                                foreach (var tap in taps)
                                    tap.SendTapped(view);
                                return;
                            }
                            break;
                    }
                }
                throw new InvalidOperationException($"Nothing at {Describe(element)} answers a tap.");
            });

        /// <summary>Taps the shown element FindByText finds for this text; throws when there is none.</summary>
        public static void Tap(string text)
        {
            var element = FindByText(text)
                ?? throw new InvalidOperationException($"No text \"{text}\" on the current page: {string.Join(" | ", Texts())}");
            Tap(element);
        }

        /// <summary>Taps the row of the ListView that shows this item of its ItemsSource (ItemTapped, and ItemSelected when selection is on).</summary>
        public static void TapRow(ListView listView, object item) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(listView);
                var rows = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                int index = rows.GetGlobalIndexOfItem(item);
                if (index < 0)
                    throw new ArgumentException("The ListView does not show this item.", nameof(item));
                TapRow(listView, rows[index]);
            });

        /// <summary>Taps the row at this index of the ListView.</summary>
        public static void TapRow(ListView listView, int index) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(listView);
                TapRow(listView, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]);
            });

        /// <summary>Types into an Entry or Editor: its Text becomes this text (TextChanged and bindings follow).</summary>
        public static void Type(InputView view, string text) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(view);
                EnsureEnabled(view);
                if (view.IsReadOnly)
                    throw new InvalidOperationException($"{Describe(view)} is read-only.");
                view.Text = text;
            });

        /// <summary>Picks the item at this index in a Picker.</summary>
        public static void Pick(Picker picker, int index) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(picker);
                EnsureEnabled(picker);
                if (index < 0 || index >= picker.Items.Count)
                    throw new ArgumentOutOfRangeException(nameof(index), $"The picker has {picker.Items.Count} items.");
                picker.SelectedIndex = index;
            });

        /// <summary>Picks the item shown with this text in a Picker.</summary>
        public static void Pick(Picker picker, string item) =>
            HeadlessPlatform.Invoke(() =>
            {
                int index = picker.Items.IndexOf(item);
                if (index < 0)
                    throw new ArgumentException($"The picker has no item \"{item}\": {string.Join(" | ", picker.Items)}", nameof(item));
                Pick(picker, index);
            });

        /// <summary>Picks a date in a DatePicker.</summary>
        public static void SetDate(DatePicker picker, DateTime date) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(picker);
                EnsureEnabled(picker);
                picker.Date = date;
            });

        /// <summary>Picks a time in a TimePicker.</summary>
        public static void SetTime(TimePicker picker, TimeSpan time) =>
            HeadlessPlatform.Invoke(() =>
            {
                EnsureReachable(picker);
                EnsureEnabled(picker);
                picker.Time = time;
            });

        // ---- the tree ----

        private static IEnumerable<Element> OnPage() =>
            Walk(HeadlessPlatform.Leaf(HeadlessPlatform.Application?.MainPage), true);

        // The element and everything inside it, in tree order: logical children, ListView rows, a page's toolbar items.
        internal static IEnumerable<Element> Walk(Element root, bool shownOnly)
        {
            if (root == null || (shownOnly && root is VisualElement visual && !visual.IsVisible))
                yield break;
            yield return root;
            var children = ((IElementController)root).LogicalChildren.ToList();
            if (root is Page page)
                children.AddRange(page.ToolbarItems);
            if (root is ViewCell viewCell && viewCell.View != null && !children.Contains(viewCell.View))
                children.Add(viewCell.View);
            if (root is ListView listView)
                children.AddRange(((ITemplatedItemsView<Cell>)listView).TemplatedItems.Where(c => !children.Contains(c)));
            foreach (var child in children)
            {
                foreach (var element in Walk(child, shownOnly))
                    yield return element;
            }
        }

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button:
                    return button.Text;
                case TextCell cell:
                    return cell.Text;
                case MenuItem menuItem:
                    return menuItem.Text;
                default:
                    return null;
            }
        }

        private static string ImageOf(VisualElement element)
        {
            ImageSource source = element is Image image ? image.Source
                : element is ImageButton imageButton ? imageButton.Source
                : element is Button button ? button.ImageSource
                : null;
            return (source as FileImageSource)?.File;
        }

        private static void TapRow(ListView listView, Cell cell)
        {
            EnsureEnabled(listView);
            if (!cell.IsEnabled)
                throw new InvalidOperationException("The ListView row is disabled.");
            var rows = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            listView.NotifyRowTapped(rows.IndexOf(cell), cell);
        }

        private static void EnsureReachable(Element element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            var current = HeadlessPlatform.Leaf(HeadlessPlatform.Application?.MainPage);
            Element e = element;
            for (; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                    throw new InvalidOperationException($"{Describe(element)} is hidden.");
            }
            if (e == null || e != current)
                throw new InvalidOperationException(
                    $"{Describe(element)} is not on the current page ({current?.GetType().Name ?? "none"}).");
        }

        private static void EnsureEnabled(VisualElement element)
        {
            if (!element.IsEnabled)
                throw new InvalidOperationException($"{Describe(element)} is disabled.");
        }

        private static string Describe(Element element)
        {
            var text = TextOf(element);
            return element.GetType().Name + (text == null ? "" : $" \"{text}\"");
        }
    }
}
