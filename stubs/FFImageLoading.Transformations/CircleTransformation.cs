// Stands in for FFImageLoading.Transformations.CircleTransformation: crops an image to a circle, with an optional border.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public string BorderHexColor { get; set; }

        public double BorderSize { get; set; }
    }
}
