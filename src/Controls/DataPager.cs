/*
 * A paging bar: four buttons move between pages, a label shows the page, the page count and the
 * total, and PageChanged tells the owner which page and size to load. Total and PageSize are
 * dependency properties whose changes only redraw the bar. The owner loads data in PageChanged and
 * then sets Total from the result. PageChanged fires on the first load and on button clicks, never
 * when PageIndex is set in code.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 分页参数: PageIndex is 1-based
    /// </summary>
    public class PageChangedEventArgs : EventArgs
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// 分页控件: raises PageChanged once when first loaded and on every page change by its buttons.
    /// </summary>
    public class DataPager : UserControl
    {
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
            nameof(PageSize), typeof(int), typeof(DataPager), new PropertyMetadata(10, (d, e) => ((DataPager)d).ShowState()));

        public static readonly DependencyProperty TotalProperty = DependencyProperty.Register(
            nameof(Total), typeof(int), typeof(DataPager), new PropertyMetadata(0, (d, e) => ((DataPager)d).ShowState()));

        public int PageSize
        {
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        public int Total
        {
            get => (int)GetValue(TotalProperty);
            set => SetValue(TotalProperty, value);
        }

        private int _pageIndex = 1;

        /// <summary>
        /// 当前页 (setting it only updates the display, it raises no PageChanged)
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            set { _pageIndex = Math.Max(1, value); ShowState(); }
        }

        /// <summary>
        /// This is the ceiling of Total/PageSize, at least 1, and a PageSize below 1 counts as 1.
        /// For example, Total 25 with PageSize 10 gives (25+9)/10 = 3, and Total 0 still gives 1.
        /// </summary>
        public int PageCount => Math.Max(1, (Total + Math.Max(1, PageSize) - 1) / Math.Max(1, PageSize));

        public Button BtnFirst { get; } = new Button { Content = "首页", Margin = new Thickness(2) };
        public Button BtnPrev { get; } = new Button { Content = "上一页", Margin = new Thickness(2) };
        public Button BtnNext { get; } = new Button { Content = "下一页", Margin = new Thickness(2) };
        public Button BtnLast { get; } = new Button { Content = "末页", Margin = new Thickness(2) };
        private readonly TextBlock _info = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };

        public event EventHandler<PageChangedEventArgs> PageChanged;

        public DataPager()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(BtnFirst);
            panel.Children.Add(BtnPrev);
            panel.Children.Add(_info);
            panel.Children.Add(BtnNext);
            panel.Children.Add(BtnLast);
            Content = panel;
            BtnFirst.Click += (s, e) => GoTo(1);
            BtnPrev.Click += (s, e) => GoTo(PageIndex - 1);
            BtnNext.Click += (s, e) => GoTo(PageIndex + 1);
            BtnLast.Click += (s, e) => GoTo(PageCount);
            // Loaded can fire again when the control re-enters the tree; the flag limits the
            // initial PageChanged to the first load.
            var loaded = false;
            Loaded += (s, e) =>
            {
                if (loaded) return;
                loaded = true;
                GoTo(PageIndex);
            };
        }

        private void GoTo(int index)
        {
            // The index is clamped to 1..PageCount before the event is raised, so GoTo(0) loads
            // page 1.
            PageIndex = Math.Min(Math.Max(1, index), PageCount);
            PageChanged?.Invoke(this, new PageChangedEventArgs { PageIndex = PageIndex, PageSize = PageSize });
        }

        private void ShowState()
        {
            // A shrinking Total pulls the page back to the last one. With Total 0 the index is
            // kept, so page 3 of 1 stays until the next GoTo.
            if (_pageIndex > PageCount && Total > 0) _pageIndex = PageCount;
            _info.Text = $"第 {_pageIndex}/{PageCount} 页  共 {Total} 条";
            // A button is enabled only where its move is possible: first and previous after page
            // 1, next and last before the last page.
            BtnFirst.IsEnabled = BtnPrev.IsEnabled = _pageIndex > 1;
            BtnNext.IsEnabled = BtnLast.IsEnabled = _pageIndex < PageCount;
        }
    }
}
