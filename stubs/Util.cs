// Stand-in for the game's modding API: helpers (Vintagestory.API.Util). Only what the parts call.
using System.Linq;

namespace Vintagestory.API.Util
{
    public static class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, T value) => (array ?? new T[0]).Concat(new[] { value }).ToArray();
    }
}
