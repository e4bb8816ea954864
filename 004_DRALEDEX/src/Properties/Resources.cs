using System.Drawing;

namespace DRALEDEX.Properties
{
    /// <summary>The program's pictures, embedded PNGs; blank placeholders stand where the art is missing.</summary>
    public static class Resources
    {
        public static Bitmap avatar_default { get { return Load("avatar_default"); } }
        public static Bitmap account_group { get { return Load("account_group"); } }

        /// <summary>
        /// The embedded picture DRALEDEX.Properties.{name}.png, as a copy: a Bitmap made from a
        /// stream needs that stream for its whole life.
        /// </summary>
        internal static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("DRALEDEX.Properties." + name + ".png"))
            using (var bitmap = new Bitmap(stream))
                return new Bitmap(bitmap);
        }
    }
}
