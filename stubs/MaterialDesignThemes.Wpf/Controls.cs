// Replacement for the controls and attached properties of MaterialDesignThemes.Wpf that the
// program uses (the library is not served by any registry here). Each is a plain WPF control
// with a default look built in code: a card frames its content, a drawer shows its right-hand
// content while open, a snackbar shows queued text for a while, a transitioner shows only its
// selected slide, and a pack icon is a blank placeholder of its kind (a ring in its foreground).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    internal static class Templates
    {
        /// <summary>A border with the control's background, border and padding around its content.</summary>
        internal static ControlTemplate Framed(Type owner, FrameworkElementFactory inside)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            border.AppendChild(inside ?? new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(owner) { VisualTree = border };
        }
    }

    /// <summary>
    /// The library's Card draws rounded corners and a shadow. Here it is only a plain border with a
    /// white background.
    /// </summary>
    public class Card : ContentControl
    {
        static Card()
        {
            TemplateProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(Templates.Framed(typeof(Card), null)));
            BackgroundProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(Brushes.White));
        }
    }

    /// <summary>
    /// An empty body: the library's Badged shows a badge from its Badge property, which this stub
    /// lacks.
    /// </summary>
    public class Badged : ContentControl
    {
    }

    /// <summary>
    /// The library slides drawers in over a dimmed overlay and also has left, top and bottom
    /// drawers. Here the right drawer just appears or disappears.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        public static readonly DependencyProperty RightDrawerContentProperty =
            DependencyProperty.Register("RightDrawerContent", typeof(object), typeof(DrawerHost));

        public static readonly DependencyProperty IsRightDrawerOpenProperty =
            DependencyProperty.Register("IsRightDrawerOpen", typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DrawerHost()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var drawer = new FrameworkElementFactory(typeof(ContentPresenter));
            drawer.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RightDrawerContentProperty));
            drawer.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            drawer.SetBinding(VisibilityProperty, new Binding("IsRightDrawerOpen")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            grid.AppendChild(drawer);
            TemplateProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(new ControlTemplate(typeof(DrawerHost)) { VisualTree = grid }));
        }

        public object RightDrawerContent
        {
            get { return GetValue(RightDrawerContentProperty); }
            set { SetValue(RightDrawerContentProperty, value); }
        }

        public bool IsRightDrawerOpen
        {
            get { return (bool)GetValue(IsRightDrawerOpenProperty); }
            set { SetValue(IsRightDrawerOpenProperty, value); }
        }
    }

    /// <summary>
    /// Only nine kinds, where the library has thousands, so the numeric values differ from the
    /// library's.
    /// </summary>
    public enum PackIconKind
    {
        AlertCircle,
        ContentCut,
        DotsHorizontal,
        EmoticonHappy,
        Folder,
        Magnify,
        Microphone,
        Plus,
        Settings
    }

    /// <summary>
    /// The library draws Kind's glyph. Here Kind is ignored and every icon is a 16 by 16 ring.
    /// </summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon));

        static PackIcon()
        {
            var ring = new FrameworkElementFactory(typeof(Ellipse));
            ring.SetValue(Shape.StrokeProperty, new TemplateBindingExtension(ForegroundProperty));
            ring.SetValue(Shape.StrokeThicknessProperty, 1.5);
            ring.SetValue(Shape.FillProperty, Brushes.Transparent);
            TemplateProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PackIcon)) { VisualTree = ring }));
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }

    /// <summary>Messages waiting for a snackbar; Enqueue hands each one to the snackbar showing this queue.</summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> _messages = new Queue<object>();
        internal event EventHandler Enqueued;

        /// <summary>
        /// The library throws on null content. Here null is queued, and TryDequeue then treats it
        /// as an empty queue.
        /// </summary>
        public void Enqueue(object content)
        {
            lock (_messages) _messages.Enqueue(content);
            if (Enqueued != null)
                Enqueued(this, EventArgs.Empty);
        }

        internal bool TryDequeue(out object content)
        {
            lock (_messages)
            {
                content = _messages.Count > 0 ? _messages.Dequeue() : null;
                return content != null;
            }
        }
    }

    /// <summary>Shows the messages of its queue one after another, each for three seconds.</summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register("MessageQueue", typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, (d, e) => ((Snackbar)d).OnMessageQueueChanged((SnackbarMessageQueue)e.OldValue, (SnackbarMessageQueue)e.NewValue)));

        /// <summary>
        /// IsActive only toggles Visibility, with none of the library's slide animation.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(Snackbar),
                new PropertyMetadata(false, (d, e) => ((Snackbar)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        static Snackbar()
        {
            TemplateProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(Templates.Framed(typeof(Snackbar), null)));
            BackgroundProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32))));
            ForegroundProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(Brushes.White));
            PaddingProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(new Thickness(16, 12, 16, 12)));
            VerticalAlignmentProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(VerticalAlignment.Bottom));
        }

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            _timer.Tick += (s, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void OnMessageQueueChanged(SnackbarMessageQueue oldQueue, SnackbarMessageQueue newQueue)
        {
            if (oldQueue != null)
                oldQueue.Enqueued -= OnEnqueued;
            if (newQueue != null)
                newQueue.Enqueued += OnEnqueued;
        }

        private void OnEnqueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsActive)
                    ShowNext();
            }));
        }

        private void ShowNext()
        {
            object content;
            _timer.Stop();
            if (MessageQueue != null && MessageQueue.TryDequeue(out content))
            {
                Content = content;
                IsActive = true;
                _timer.Start();
            }
            else
            {
                IsActive = false;
            }
        }
    }

    public class TransitionerSlide : ContentControl
    {
    }

    /// <summary>Holds slides on top of each other and shows only the selected one.</summary>
    public class Transitioner : Selector
    {
        static Transitioner()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(Transitioner), new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TransitionerSlide;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TransitionerSlide();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ShowSelected();
        }

        /// <summary>
        /// The library animates slide changes. Here every slide but the selected one is simply
        /// collapsed.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ShowSelected();
        }

        private void ShowSelected()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var slide = ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                if (slide != null)
                    slide.Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    public static class HintAssist
    {
        /// <summary>
        /// Only stored: nothing in this stub shows the hint, unlike the library's text box styles.
        /// </summary>
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist));

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }
    }

    public static class RippleAssist
    {
        public static readonly DependencyProperty IsCenteredProperty =
            DependencyProperty.RegisterAttached("IsCentered", typeof(bool), typeof(RippleAssist));

        public static readonly DependencyProperty RippleSizeMultiplierProperty =
            DependencyProperty.RegisterAttached("RippleSizeMultiplier", typeof(double), typeof(RippleAssist), new PropertyMetadata(1.0));
    }
}
