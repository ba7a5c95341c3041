/*
 * Holds one shared constant, the golden ratio (1 + √5) / 2.
 */
namespace Comma.Core
{
    public static class CommaConstant
    {
        public const double PHI = 1.618033988749895;
    }
}
