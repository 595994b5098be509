// Stand-in for the AdornedControl library: a ContentControl that shows AdornerContent in an adorner
// over its content while IsAdornerVisible is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AdornedControl
{
    public enum AdornerPlacement
    {
        Inside,
        Outside
    }

    public class AdornedControl : ContentControl
    {
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            nameof(IsAdornerVisible), typeof(bool), typeof(AdornedControl),
            new FrameworkPropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.Register(
            nameof(AdornerContent), typeof(FrameworkElement), typeof(AdornedControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((AdornedControl)d).ReplaceAdorner()));

        public static readonly DependencyProperty HorizontalAdornerPlacementProperty = DependencyProperty.Register(
            nameof(HorizontalAdornerPlacement), typeof(AdornerPlacement), typeof(AdornedControl),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty VerticalAdornerPlacementProperty = DependencyProperty.Register(
            nameof(VerticalAdornerPlacement), typeof(AdornerPlacement), typeof(AdornedControl),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside, FrameworkPropertyMetadataOptions.AffectsArrange));

        private ContentAdorner _adorner;

        public AdornedControl()
        {
            // The adorner layer exists only once the control is in a window.
            Loaded += (s, e) => UpdateAdorner();
            Unloaded += (s, e) => HideAdorner();
        }

        public bool IsAdornerVisible
        {
            get => (bool)GetValue(IsAdornerVisibleProperty);
            set => SetValue(IsAdornerVisibleProperty, value);
        }

        public FrameworkElement AdornerContent
        {
            get => (FrameworkElement)GetValue(AdornerContentProperty);
            set => SetValue(AdornerContentProperty, value);
        }

        public AdornerPlacement HorizontalAdornerPlacement
        {
            get => (AdornerPlacement)GetValue(HorizontalAdornerPlacementProperty);
            set => SetValue(HorizontalAdornerPlacementProperty, value);
        }

        public AdornerPlacement VerticalAdornerPlacement
        {
            get => (AdornerPlacement)GetValue(VerticalAdornerPlacementProperty);
            set => SetValue(VerticalAdornerPlacementProperty, value);
        }

        private void ReplaceAdorner()
        {
            HideAdorner();
            UpdateAdorner();
        }

        private void UpdateAdorner()
        {
            if (!IsAdornerVisible || AdornerContent == null)
            {
                HideAdorner();
                return;
            }
            if (_adorner != null) return;
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null) return;
            _adorner = new ContentAdorner(this, AdornerContent);
            layer.Add(_adorner);
        }

        private void HideAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(this)?.Remove(_adorner);
            _adorner.DisconnectChild();
            _adorner = null;
        }

        /// <summary>
        /// Hosts the adorner content and places it over the control, or beside it for Outside.
        /// </summary>
        private class ContentAdorner : Adorner
        {
            private readonly AdornedControl _owner;
            private readonly FrameworkElement _child;

            public ContentAdorner(AdornedControl owner, FrameworkElement child) : base(owner)
            {
                _owner = owner;
                _child = child;
                AddLogicalChild(child);
                AddVisualChild(child);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index)
            {
                return _child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _child.Measure(_owner.RenderSize);
                return _owner.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                var size = _owner.RenderSize;
                var x = _owner.HorizontalAdornerPlacement == AdornerPlacement.Outside ? size.Width : 0;
                var y = _owner.VerticalAdornerPlacement == AdornerPlacement.Outside ? size.Height : 0;
                var width = _owner.HorizontalAdornerPlacement == AdornerPlacement.Outside ? _child.DesiredSize.Width : size.Width;
                var height = _owner.VerticalAdornerPlacement == AdornerPlacement.Outside ? _child.DesiredSize.Height : size.Height;
                _child.Arrange(new Rect(x, y, width, height));
                return finalSize;
            }

            public void DisconnectChild()
            {
                RemoveLogicalChild(_child);
                RemoveVisualChild(_child);
            }
        }
    }
}
