/*
 * Marks an element position as an image by setting its object kind.
 */
namespace EVVALOR.Concord.WebSign.plugin
{
    public class ImagePosition : ElementPosition
    {
        public ImagePosition()
        {
            this.ObjectKind = "Image";
        }
    }
}
