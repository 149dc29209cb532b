// Stand-in for the Unity Input System package (UnityEngine.InputSystem.Utilities): FourCC, ReadOnlyArray.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct FourCC
    {
        readonly int _code;
        public FourCC(char a, char b, char c, char d) { _code = (a << 24) | (b << 16) | (c << 8) | d; }
        public override string ToString() => $"{(char)(_code >> 24)}{(char)((_code >> 16) & 0xFF)}{(char)((_code >> 8) & 0xFF)}{(char)(_code & 0xFF)}";
    }

    /// <summary>
    /// Offers only Count and enumeration; the package type also has an indexer.
    /// </summary>
    public struct ReadOnlyArray<TValue>
    {
        readonly TValue[] _items;
        internal ReadOnlyArray(TValue[] items) { _items = items ?? new TValue[0]; }
        public int Count => _items?.Length ?? 0;
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_items ?? new TValue[0])).GetEnumerator();
    }
}
