/*
 * Computes and verifies chained SHA-256 integrity values for event index files and for single
 * events. For an index, it reads the collection file through a replaceable file-system provider
 * and hashes it. It then hashes the index header around that hash. Finally it hashes the given
 * previous data integrity, the index number and the new data integrity into a position value.
 * Since each position value depends on the prevDi supplied, checking must use the same prevDi as
 * setting did. Per-event values follow the same data-then-position chain over a text serialization
 * of the event.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Dorsavan.AppEvents;
using Dorsavan.FileSystem;
using System.Security.Cryptography;
using Dorsavan.Constants;

namespace Dorsavan.ClientManagementService
{
    public static class Integrity
    {
        /// <summary>
        /// Static and shared by every caller. Setting it to null makes every index computation
        /// throw until it is set again.
        /// </summary>
        private static IFileSystemProvider _fileSystemProvider = new FileSystemProvider();
        public static IFileSystemProvider FileSystemProvider
        {
            get { return _fileSystemProvider; }
            set { _fileSystemProvider = value; }
        }

        /// <summary>
        /// Dopocita integrity indexu a naplni je do zadaneho parametru
        /// </summary>
        public static void SetIndexIntegrity(string indexPath, AppEventCollectionIndex index, byte[] prevDi)
        {
            // The algorithm fields below must be set before the computation, because
            // ComputeIndexIntegrity reads them back from the index itself.
            if (index == null) throw new ArgumentNullException("index");

            // 1. nastaveni typu integrity
            index.DataIntegrityAlgorithm = (int)IntegrityAlgorithm.SHA256;
            index.PositionIntegrityAlgorithm = (int)IntegrityAlgorithm.SHA256;
            index.CollectionIntegrityAlgorithm = (int)IntegrityAlgorithm.SHA256;

            // 2. naplneni integrity
            IndexIntegrity ii = ComputeIndexIntegrity(indexPath, index, prevDi);

            // 3. nastaveni property
            index.DataIntegrity = ii.DataIntegrity;
            index.PositionIntegrity = ii.PositionIntegrity;
            index.CollectionIntegrity = ii.CollectionIntegrity;
        }

        public static bool CheckIndexIntegrity(string indexPath, AppEventCollectionIndex index, byte[] prevDi)
        {
            if (index == null) throw new ArgumentNullException("index");

            // The recomputation uses the algorithm numbers stored in the index, so an index
            // holding Unknown (0) throws instead of returning false.
            IndexIntegrity ii = ComputeIndexIntegrity(indexPath, index, prevDi);

            // 2. porovnat
            bool di = ii.DataIntegrity.SequenceEqual(index.DataIntegrity);
            bool pi = ii.PositionIntegrity.SequenceEqual(index.PositionIntegrity);

            // Only DataIntegrity and PositionIntegrity decide the result. CollectionIntegrity is
            // recomputed but not compared.
            if (di)
                return pi;
            else
                return false;
        }

        /// <summary>
        /// Dopocita integrity indexu
        /// </summary>
        private static IndexIntegrity ComputeIndexIntegrity(string indexPath, AppEventCollectionIndex index, byte[] prevDi)
        {
            if (_fileSystemProvider == null) throw new InvalidOperationException("Musite nastavit propertu Integrity.FileSystemProvider.");

            // 1. dopocitat hashe
            string acPath = Path.Combine(Path.GetDirectoryName(indexPath), index.CollectionFileName);
            // The collection file is taken from the index's own directory, and all of its bytes
            // are hashed into ci.
            byte[] ac = _fileSystemProvider.ReadAllBytes(acPath);
            byte[] ci = ComputeHash(ac, (IntegrityAlgorithm)index.CollectionIntegrityAlgorithm);
            // di covers the header fields together with ci. Editing either the collection file or
            // any header field therefore changes di, and through it pi.
            byte[] toDi = JoinData(index.CollectionFirstEventNr, ci, index.CollectionLastEventNr, index.CollectionEventCount, index.CollectionStartTime, index.CollectionEndTime, index.CollectionIntegrityAlgorithm);
            byte[] di = ComputeHash(toDi, (IntegrityAlgorithm)index.DataIntegrityAlgorithm);

            IndexInfo indexInfo = IndexInfo.Parse(indexPath);
            // The position number comes from the index file name, e.g. 12 for a name ending
            // ".12.index.xml". A name without that number throws.
            int clen = indexInfo.Nr;
            // With a 32-byte prevDi, this buffer is 32 + 4 + 32 = 68 bytes.
            byte[] toPi = JoinData(prevDi, clen, di);
            byte[] pi = ComputeHash(toPi, (IntegrityAlgorithm)index.PositionIntegrityAlgorithm);

            return new IndexIntegrity { DataIntegrity = di, PositionIntegrity = pi, CollectionIntegrity = ci };
        }

        /// <summary>
        /// Dopocita integrity daneho zaznamu
        /// </summary>
        public static IterationStepResult ComputeDataIntegrity(AppEvent appEvent, byte[] prevDi)
        {
            // The algorithms come from the event itself. di covers the serialized content, and pi
            // links prevDi, the event Nr and di the same way as for indexes.
            byte[] data = SerializeData(appEvent);
            byte[] di = ComputeHash(data, (IntegrityAlgorithm)appEvent.DataIntegrityAlgorithm);
            byte[] toPi = JoinData(prevDi, appEvent.Nr, di);
            byte[] pi = ComputeHash(toPi, (IntegrityAlgorithm)appEvent.PositionIntegrityAlgorithm);
            return new IterationStepResult { DataIntegrity = di, PositionIntegrity = pi };
        }

        /// <summary>
        /// Serializuje data do byte[] tak, aby je bylo mozne pouzit pro vypocet integrity
        /// </summary>
        private static byte[] SerializeData(AppEvent appEvent)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(appEvent.Type); // kvuli tomu, aby se kontrolovala i typova integrita
            sb.Append(appEvent.Id);
            // Fields are appended without separators in a fixed order. Any change to the order or
            // to the set of fields alters every hash.
            foreach (var item in appEvent.PropertyCollection)
            {
                sb.Append(item.Name);
                sb.Append(item.Value);
            }
            sb.Append(appEvent.XmlProperty.Name);
            sb.Append(appEvent.XmlProperty.SerializeToString());
            sb.Append(appEvent.Nr);

            // Encoding.ASCII replaces each non-ASCII character with '?' before hashing.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Spoji poslednu di, clock cislo a aktualni di do bufferu, ktery se pouzije pri vypoctu pi
        /// </summary>
        private static byte[] JoinData(byte[] lastDi, int clen, byte[] di)
        {
            // BitConverter emits the 4 bytes in the machine's byte order.
            byte[] bb = BitConverter.GetBytes(clen);
            return Constants.Utils.ConcatArrays<byte>(lastDi, bb, di);
        }

        private static byte[] JoinData(int lastDi, int nr, byte[] di)
        {
            // Both integers become 4 bytes each, so with a 32-byte di the buffer is 40 bytes.
            byte[] ld = BitConverter.GetBytes(lastDi);
            byte[] n = BitConverter.GetBytes(nr);
            return Constants.Utils.ConcatArrays<byte>(ld, n, di);
        }

        private static byte[] JoinData(int cfen, byte[] ci, int clen, int cec, DateTime cst, DateTime cet, int cia)
        {
            byte[] r_cfen = BitConverter.GetBytes(cfen);
            byte[] r_clen = BitConverter.GetBytes(clen);
            byte[] r_cec = BitConverter.GetBytes(cec);
            // Dates are formatted with the invariant culture, so the text, and therefore the hash,
            // does not depend on the machine's regional settings.
            byte[] r_cst = Encoding.ASCII.GetBytes(cst.ToString(System.Globalization.CultureInfo.InvariantCulture));
            byte[] r_cet = Encoding.ASCII.GetBytes(cet.ToString(System.Globalization.CultureInfo.InvariantCulture));
            byte[] r_cia = BitConverter.GetBytes(cia);

            // The output order (cfen, ci, clen, cec, cst, cet, cia) differs from the parameter
            // order and must stay fixed for earlier hashes to verify.
            return Constants.Utils.ConcatArrays<byte>(r_cfen, ci, r_clen, r_cec, r_cst, r_cet, r_cia);
        }

        private static byte[] ComputeHash(byte[] data, IntegrityAlgorithm algorithm)
        {
            byte[] ret;
            switch (algorithm)
            {
                // SHA256 is the only accepted value, and its result is always 32 bytes.
                case IntegrityAlgorithm.SHA256:
                    using (var sha256 = new SHA256Managed())
                    {
                        ret = sha256.ComputeHash(data);
                    }
                    break;
                // Unknown (0), the enum default, and any unlisted number end here.
                default:
                    throw new InvalidOperationException("Unknown hash algorithm.");
            }
            return ret;
        }

        /// <summary>
        /// Holds the three values computed for one index before they are copied onto it or compared
        /// with it.
        /// </summary>
        internal class IndexIntegrity
        {
            public byte[] DataIntegrity { get; set; }
            public byte[] PositionIntegrity { get; set; }
            public byte[] CollectionIntegrity { get; set; }
        }

        /// <summary>
        /// Per-event pair; its DataIntegrity is the kind of value these methods take as prevDi.
        /// </summary>
        public class IterationStepResult
        {
            public byte[] DataIntegrity { get; set; }
            public byte[] PositionIntegrity { get; set; }
        }
    }

    /// <summary>
    /// Typ algoritmu vypoctu integrity
    /// </summary>
    public enum IntegrityAlgorithm
    {
        /// <summary>
        /// Stored as an int on indexes and events. ComputeHash rejects 0.
        /// </summary>
        Unknown = 0,
        SHA256 = 1
    }
}
