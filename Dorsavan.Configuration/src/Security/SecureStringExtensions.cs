using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Dorsavan.Configuration.Security {
    /// <summary>
    /// This class provides extensions for securestrings
    /// </summary>
    public static class SecureStringExtensions {
        /// <summary>
        /// This method returns the length of a secure string data buffer.
        /// </summary>
        private static int GetByteCount(this SecureString str) {
            // Byte count is characters times the UTF-16 char size of the buffer GetByteArray
            // copies, e.g. 8 characters at 2 bytes give 16 bytes.
            return sizeof(char) * (str.Length);
        }



        /// <summary>
        /// This method converts a secure string in a byte array
        /// </summary>
        /// <param name="str">A SecureString variable we created.</param>
        /// <returns>A sensitive byte array with the decrypted data.</returns>
        public static SensitiveByteArray GetByteArray(this SecureString str) {
            // Allocate the region to be secure and copy the data in.
            SensitiveByteArray array = new SensitiveByteArray(str.GetByteCount());
            // Kept at zero until allocation succeeds so the finally block frees only memory that
            // was actually allocated.
            IntPtr ptr = IntPtr.Zero;
            try {
                // Marshal the SecureString buffer into global memory and copy it to our byte array
                ptr = Marshal.SecureStringToGlobalAllocUnicode(str);
                Marshal.Copy(ptr, array.Data, 0, array.Data.Length);
            } catch {
                // On failure the partially filled buffer is wiped and unpinned before the
                // exception propagates.
                array.Dispose();
                throw;
            } finally {
                // Zeroes the unmanaged copy before freeing it, so plain text does not stay in
                // global memory.
                if (ptr != IntPtr.Zero) { Marshal.ZeroFreeGlobalAllocUnicode(ptr); }
            }
            // Return the byte array
            return array;
        }

        /// <summary>
        /// Builds a secure string from UTF-16 bytes, the reverse of GetByteArray.
        /// </summary>
        public static SecureString ToSecureString(this byte[] data) {
            SecureString str = new SecureString();
            for (int i = 0; i + 1 < data.Length; i += 2) {
                str.AppendChar((char)(data[i] | (data[i + 1] << 8)));
            }
            str.MakeReadOnly();
            return str;
        }
    }

    /// <summary>
    /// Pins the data so the garbage collector cannot move it and leave unwiped copies elsewhere in
    /// memory.
    /// </summary>
    public abstract class SensitiveData<T> : IDisposable where T : class {
        protected GCHandle _gcHandle;
        protected T _data;

        public SensitiveData(T data) {
            _gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            _data = data;
        }
        ~SensitiveData() { Dispose(false); }

        public T Data {
            get { return _data; }
        }


        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        /// <summary>
        /// Wiping and unpinning happen only on explicit Dispose; the finalizer path does neither,
        /// and a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    if (_data != null) {
                        // Clear runs before the reference is dropped because derived classes wipe
                        // through the field.
                        this.Clear();
                        _data = null;
                    }
                    if (_gcHandle.IsAllocated) { _gcHandle.Free(); }
                }
            }
        }

        public abstract void Clear();
    }

    /// <summary>
    /// Holds sensitive data in a pinned byte array
    /// </summary>
    public class SensitiveByteArray : SensitiveData<byte[]> {

        /// <summary>
        /// This constructor will initialize a byte array.
        /// </summary>
        public SensitiveByteArray(int count)
            : this(new byte[count]) {
        }

        /// <summary>
        /// This constructor receives a byte array, stores it and pins it in memory
        /// </summary>
        public SensitiveByteArray(byte[] data)
            : base(data) {
        }

        /// <summary>
        /// This method converts the conents of a byte array secure string.
        /// </summary>
        /// <returns>A SecureString object containing the decrypted data.</returns>
        public SecureString ToSecureString() {
            return this.Data.ToSecureString();
        }

        /// <summary>
        /// Converts the contents of a sensitive byte array to a string
        /// </summary>
        /// <returns>A base64 string containing the data.</returns>
        public string ToProtectedString() {
            // The Base64 result is an ordinary managed string that this class never wipes.
            return Convert.ToBase64String(Data);
        }

        public static SensitiveByteArray FromProtectedString(string protectedString) {
            return new SensitiveByteArray(Convert.FromBase64String(protectedString));
        }

        /// <summary>
        /// Clears out the contents of the data
        /// </summary>
        public override void Clear() {
            Array.Clear(_data, 0, _data.Length);
        }


    }
}
