/*
 * Overlays a button on a VolumeGraph inside an absolute layout, with both stretched to the full
 * allocated size and the graph ignoring touches so taps reach the button. Value reads and writes
 * the graph's value. Dispose detaches and nulls both children, so Image and Value throw
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MiroBex
{
  internal class VolumeButton : AbsoluteLayout, IDisposable
  {
    public Button m_button;
    VolumeGraph m_graph=null;
    string m_callback = null;
    public ImageSource Image {
      get { return m_button.ImageSource; }
      set { m_button.ImageSource = value; }
    }
    public int Value 
    {
      get { return m_graph.Value; }
      set { m_graph.Value = value; } 
    }
    public VolumeButton(string img, string callback, string styleId)
    {
      m_callback = callback;
      m_button = new Button
      {
        ImageSource = img,
        BackgroundColor = Color.Transparent,
        InputTransparent=false
      };
      if (null!=styleId) {
        m_button.StyleId = styleId;
      }
      m_graph = new VolumeGraph
      {
        InputTransparent = true,
        VerticalOptions = LayoutOptions.End
      };
      // The graph is added first so that the button lies above it.
      Children.Add(m_graph);
      Children.Add(m_button);
    }
    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);
      SetLayoutBounds(m_button, new Rectangle(0, 0, width, height));
      SetLayoutBounds(m_graph, new Rectangle(0, 0, width, height));
      // Keeps the button above the graph after its bounds are reset.
      RaiseChild(m_button);
    }
    #region IDisposable Support
    ~VolumeButton() {
      // Runs only when Dispose was never called, because Dispose suppresses finalization.
      Base.DisposeUtils.LogUndisposed(this);
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool isDisposing)
    {
      // Children are removed only on explicit disposal, and the finalizer path skips this block.
      if (isDisposing)
      {
        Children.Remove(m_button);
        Children.Remove(m_graph);
        m_button = null;
        m_graph = null;
      }
    }
    #endregion
  }
}
