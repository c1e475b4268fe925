namespace Core.Drawing
{
    /// <summary>
    /// How cards are exported to images.
    /// </summary>
    public class OutputParams
    {
        /// <summary>
        /// Turns applied to the card, clockwise.
        /// </summary>
        public enum Orientation
        {
            NoRotation,
            Rotation90,
            Rotation180,
            Rotation270
        }

        public float Ppi { get; set; } = 300.0f;

        public bool IncludeBleed { get; set; }

        public Image.Format Format { get; set; } = Image.Format.PNG;

        public Orientation FrontOrientation;

        public Orientation BackOrientation;

        /// <summary>
        /// The orientation half a turn away, as a back turned over for printing on both sides.
        /// </summary>
        public static Orientation GetFlippedOrientation(Orientation orientation) => (Orientation)(((int)orientation + 2) % 4);

        public bool IsFlippedOrientation(Orientation front, Orientation back) => back == GetFlippedOrientation(front);
    }
}
