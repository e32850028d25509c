/*
 * Simple holder for a camera resolution: an id, a width and a height, each a read-write property
 * with no checks.
 */
using TeltaTo;

namespace TeltaTo
{
  public class WMCameraResolution
  {
    private int id, width, height;

    public int Id
    {
      get { return id; }
      set { this.id = value; }
    }

    public int Width
    {
      get { return width; }
      set { this.width = value; }
    }

    public int Height
    {
      get { return height; }
      set { this.height = value; }
    }

  }
}
