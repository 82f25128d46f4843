/*
 * Shows a 0 to 100 level as a horizontal row of six coloured bars (two red, two yellow, two
 * green), hiding bars from the left so the visible ones fill from the green end. Setting Value
 * reruns the visibility pass only when the value changes.
 */
using System;
using Xamarin.Forms;

namespace MiroBex
{
    class VolumeGraph : StackLayout
    {
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (m_value != value)
                {
                    m_value = value;
                    Update();
                }
            }

        }

        public VolumeGraph() 
        {
            // -1 never equals a clamped value, so setting 0 still triggers Update; until the first
            // set, all six bars stay visible.
            m_value = -1;
            this.Padding = new Thickness(0);
            this.Spacing = 2;
            this.Orientation = StackOrientation.Horizontal;
            this.BackgroundColor = Color.Transparent;
            for(int i=0; i<6; i++)
            {
                Color color = Color.FromRgba(255, 255, 0, 180);
                if (i < 2)
                    color = Color.FromRgba(255, 0, 0, 180); 
                if (i > 3)
                    color = Color.FromRgba(0, 255, 0, 180); 
                this.Children.Add(new BoxView() { Color = color, HeightRequest = 4 }); ;
            }
        }

        private int m_value;

        private void Update()
        {
            // This clamp overwrites the stored field, so setting 150 stores 100.
            if (m_value > 100)
                m_value = 100;
            if (m_value < 0)
                m_value = 0;

            float part = 100f / Children.Count;
            // Adding 0.4 rounds fractions of 0.6 or more up. With six bars each part is about
            // 16.67, so 50 gives 3.4, which truncates to 3 bars, and 60 gives 4.
            int count = (int)((((float)m_value) / part) + 0.4f);  
            int start = Children.Count - count;

            foreach(View child in this.Children)
            {
                // Only indices from start upward show, so a count of 3 shows bars 3 to 5.
                child.IsVisible = (this.Children.IndexOf(child) >= start);
            }
        }
    }
}
