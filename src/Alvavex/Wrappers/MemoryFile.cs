/*
 * Reads a whole file into memory and pins the array so its address stays fixed until Dispose.
 * MemoryString formats that address and the size as "#;address#size;".
 */
namespace Alvavex.Wrappers
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    public class MemoryFile : IDisposable
    {
        GCHandle PinnedMemory;

        public MemoryFile(string FileName)
        {
            this.Name = FileName;
            Data = File.ReadAllBytes(FileName);
            PinnedMemory = GCHandle.Alloc(Data, GCHandleType.Pinned);
        }

        public string Name { get; }

        public byte[] Data { get; }

        public int Size => Data.Length;

        /// <summary>
        /// Only valid before Dispose, because a freed handle makes this throw.
        /// </summary>
        public IntPtr Address => PinnedMemory.AddrOfPinnedObject();

        public string MemoryString => "#;" + Address + "#" + Size + ";";

        public void Dispose()
        {
            if (PinnedMemory.IsAllocated)
                PinnedMemory.Free();
        }
    }
}
