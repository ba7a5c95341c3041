using System.Drawing;
using Comma.Core.Properties;

namespace Comma.Core
{
    public static class SharedResources
    {
        /// <summary>
        /// Each read goes through the resource manager; no copy is cached.
        /// </summary>
        public static Bitmap Logo24x24 => Resources.Comma_Logo_24x24;
    }
}
