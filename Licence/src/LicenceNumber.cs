/*
 * Packs licence fields into a 96-bit layout, protects it with a check byte and a chained XOR, and
 * renders it as an 18-character Base32_2 string; parsing runs the same steps backwards. One
 * constructor builds a new number from field values and the other decodes a string. Both assign
 * fields through private setters that throw ArgumentOutOfRangeException outside each field's bit
 * width. The licence type decides whether the date bits hold an expiration date or a validity
 * period, so it must be set before either is handled.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace Licence {
    /// <summary>
    /// Bit layout, lowest bit first within each of the 12 bytes: 0-7 check byte, 8-31 LicenceId,
    /// 32-35 LicenceType, 36-39 version, 40-49 ComputersCount, 50-55 unused, 56-62 year offset or
    /// validity years, 63-66 month, 67-71 day, 72-79 VarCode, 80-89 random, 90-95 unused.
    /// </summary>
    public class LicenceNumber {
        private ulong _licenceId;
        private LicenceType _licenceType;
        private bool _licenceTypeSet = false;
        private ulong _licenceNumberVersion;
        private ulong _computersCount;
        private DateTime _expiration;
        private ulong _validityYears;
        private ulong _validityMonths;
        private ulong _validityDays;
        private ulong _varCode;

        #region public properties
        /// <summary>
        /// Throws until LicenceType has been assigned; SALES and the zero value mean a validity
        /// period (type B), and every other type means an absolute expiration date (type A).
        /// </summary>
        public bool IsExpirationTypeA {
            get {
                if (!_licenceTypeSet) {
                    throw new Exception("LicenceType property has to be set.");
                }

                if (LicenceType == LicenceType.SALES || LicenceType == 0) {
                    return false;
                }

                return true;
            }
        }
        public string LicenceNumberString { get; private set; }

        /// <summary>
        /// Should be unique within organization
        /// <0;(2^24)-1>
        /// </summary>
        public ulong LicenceId {
            get { return _licenceId; }
            private set {
                // The cast binds before the subtraction, giving 16777216 - 1 = 16777215, the
                // largest 24-bit value.
                ValidRange("LicenceId", value, 0, (ulong)Math.Pow(2, 24) - 1);
                _licenceId = value;
            }
        }
        /// <summary>
        /// <0,15>
        /// </summary>
        public LicenceType LicenceType {
            get { return _licenceType; }
            private set {
                ValidRange("LicenceType", (ulong)value, 0, 15);
                _licenceType = value;
                _licenceTypeSet = true;
            }
        }
        /// <summary>
        /// <0;15>
        /// </summary>
        public ulong LicenceNumberVersion {
            get { return _licenceNumberVersion; }
            private set {
                ValidRange("LicenceNumberVersion", value, 0, 15);
                _licenceNumberVersion = value;
            }
        }
        /// <summary>
        /// 1024 devices
        /// </summary>
        public ulong ComputersCount {
            get { return _computersCount; }
            private set {
                ValidRange("ComputersCount", value, 0, 1023);
                _computersCount = value;
            }
        }
        /// <summary>
        /// max year = 2000 + 127 = 2127
        /// </summary>
        public DateTime Expiration {
            get { return _expiration; }
            private set {
                // Only the date parts are encoded, with the year stored as an offset from 2000 in
                // 7 bits (2127 maps to 127), so any time of day given to the constructor is lost
                // after a round trip.
                ValidRange("ExpirationYear", (ulong)value.Year, 2000, 2000 + 127);
                ValidRange("ExpirationMonth", (ulong)value.Month, 1, 12);
                ValidRange("ExpirationDay", (ulong)value.Day, 1, 31);
                _expiration = value;
            }
        }
        public ulong ValidityYears {
            get { return _validityYears; }
            private set {
                ValidRange("ValidityYears", value, 0, 127);
                _validityYears = value;
            }
        }
        public ulong ValidityMonths {
            get { return _validityMonths; }
            private set {
                // Months up to 12 and days up to 31 fit the same 4- and 5-bit fields used for the
                // expiration month and day.
                ValidRange("ValidityMonths", value, 0, 12);
                _validityMonths = value;
            }
        }
        public ulong ValidityDays {
            get { return _validityDays; }
            private set {
                ValidRange("ValidityDays", value, 0, 31);
                _validityDays = value;
            }
        }
        public ulong VarCode {
            get { return _varCode; }
            private set {
                ValidRange("VarCode", value, 0, 255);
                _varCode = value;
            }
        }
        #endregion public properties

        #region constructors
        /// <summary>
        /// LicenceNumberString keeps the input as given, hyphens included; any decoding, check-byte
        /// or range failure surfaces as an exception from this constructor.
        /// </summary>
        public LicenceNumber(string licenceNumber) {
            LicenceNumberString = licenceNumber;
            ParseLicenceNumber(licenceNumber);
        }

        // only for creating licence number
        // check the max born validity dates
        public LicenceNumber(ulong licenceId,
                             LicenceType licenceType,
                             ulong computersCount,
                             DateTime? expiration,
                             ulong? validityYears,
                             ulong? validityMonths,
                             ulong? validityDays,
                             ulong varCode) {
            // LicenceType is set before IsExpirationTypeA is read, since that property throws
            // otherwise; for type A the validity fields stay zero, and for type B Expiration stays
            // DateTime.MinValue.
            LicenceId = licenceId;
            LicenceType = licenceType;
            ComputersCount = computersCount;

            if (IsExpirationTypeA) {
                if (expiration != null) {
                    Expiration = expiration.Value;
                } else {
                    throw new NotSupportedException(String.Format("Expiration property has to be set for LicenceType {0}", LicenceType));
                }
            } else {// "Move validity date to GPS licence"
                if (validityYears != null && validityMonths != null && validityDays != null) {
                    ValidityYears = validityYears.Value;
                    ValidityMonths = validityMonths.Value;
                    ValidityDays = validityDays.Value;
                } else {
                    throw new NotSupportedException(String.Format("ValidityYears/Months/Days properties have to be set for LicenceType {0}", LicenceType));
                }
            }

            VarCode = varCode;

            LicenceNumberString = CreateLicenceNumber();
        }
        #endregion constructors

        #region private methods
        private void ValidRange(string name, ulong value, ulong minValue, ulong maxValue) {
            if (value < minValue || value > maxValue) {
                throw new ArgumentOutOfRangeException(name, value, null);
            }
        }

        /// <summary>
        /// Byte 0 stays zero while the fields are written, then receives the check byte computed
        /// over bytes 1 to 11.
        /// </summary>
        private string CreateLicenceNumber() {
            byte[] rawLicenceNumberByteArray = new byte[12];
            BitArray ba = new BitArray(rawLicenceNumberByteArray.Length * 8);

            AddIntegerValueToBitArray(LicenceId, ba, 8, 24);
            AddIntegerValueToBitArray((ulong)LicenceType, ba, 32, 4);
            LicenceNumberVersion = 1;
            AddIntegerValueToBitArray(LicenceNumberVersion, ba, 36, 4);
            AddIntegerValueToBitArray(ComputersCount, ba, 40, 10);

            if (IsExpirationTypeA) {
                AddIntegerValueToBitArray((ulong)(Expiration.Year - 2000), ba, 56, 7);
                AddIntegerValueToBitArray((ulong)Expiration.Month, ba, 63, 4);
                AddIntegerValueToBitArray((ulong)Expiration.Day, ba, 67, 5);
            } else {
                AddIntegerValueToBitArray(ValidityYears, ba, 56, 7);
                AddIntegerValueToBitArray(ValidityMonths, ba, 63, 4);
                AddIntegerValueToBitArray(ValidityDays, ba, 67, 5);
            }

            AddIntegerValueToBitArray(VarCode, ba, 72, 8);

            // to avoid same license numbers
            byte[] randomBytes = new byte[2];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);
            ulong random1 = Convert.ToUInt64(randomBytes[0]);
            ulong random10bits = Convert.ToUInt64(randomBytes[1]);
            // The first random byte fills bits 80-87 and only the low two bits of the second fill
            // bits 88-89, 10 random bits in all, so two numbers with identical fields usually
            // differ.
            AddIntegerValueToBitArray(random1, ba, 80, 8);
            AddIntegerValueToBitArray(random10bits, ba, 88, 2);

            // createCRC
            ba.CopyTo(rawLicenceNumberByteArray, 0);
            // CopyTo puts bit 0 into the lowest bit of byte 0, the same order the BitArray(byte[])
            // constructor reads when parsing.
            rawLicenceNumberByteArray[0] = ComputeCrc(rawLicenceNumberByteArray);

            // convert licence number
            byte[] convertedLicenceNumberByteArray = GetConvertedLicenceNumberByteArray(rawLicenceNumberByteArray);

            // create licence number string
            string licenceNumberString = Base32_2.ToBase32String(convertedLicenceNumberByteArray);
            // Twelve bytes (96 bits) encode to 20 five-bit characters; the first 18 carry bits
            // 0-89, which hold all the data, and the two dropped characters are replaced by
            // padding when parsing.
            licenceNumberString = licenceNumberString.Substring(0, 18);

            return licenceNumberString;
        }

        /// <summary>
        /// Writes the lowest bitCount bits of the value, least significant first; any higher bits
        /// are ignored.
        /// </summary>
        private void AddIntegerValueToBitArray(ulong integerValue, BitArray bitArray, int bitArrayPosition, int bitCount) {
            for (int i = 0; i < bitCount; i++) {
                bitArray[bitArrayPosition + i] = Convert.ToBoolean((integerValue >> i) & 1);
            }
        }

        /// <summary>
        /// Inverse of AddIntegerValueToBitArray: bit i adds 2^i, so the bits true, false, true read
        /// as 5.
        /// </summary>
        public ulong GetIntegerValueFromBitArray(BitArray bitArray, int bitArrayPosition, int bitCount) {
            ulong result = 0;

            for (int i = 0; i < bitCount; i++) {
                result += Convert.ToUInt64(bitArray[bitArrayPosition + i]) * (ulong)(Math.Pow(2, i));
            }

            return result;
        }

        /// <summary>
        /// The check byte is the first byte of the SHA-256 hash of bytes 1 to 11; byte 0 is
        /// excluded so that the stored value can be compared with a fresh one.
        /// </summary>
        private byte ComputeCrc(byte[] rawLicenceNumberByteArray) {
            byte[] crcSource = new byte[rawLicenceNumberByteArray.Length - 1];
            Array.Copy(rawLicenceNumberByteArray, 1, crcSource, 0, rawLicenceNumberByteArray.Length - 1);

            return SHA256Managed.Create().ComputeHash(crcSource)[0];
        }

        /// <summary>
        /// Each output byte is the XOR of all raw bytes up to it, e.g. raw A, B, C becomes A, A^B,
        /// A^B^C, so the check byte and every field affect all later bytes of the string.
        /// </summary>
        private byte[] GetConvertedLicenceNumberByteArray(byte[] rawLicenceNumberByteArray) {
            byte[] convertedLicenceNumberByteArray = new byte[rawLicenceNumberByteArray.Length];

            for (int i = 0; i < rawLicenceNumberByteArray.Length; i++) {
                if (i == 0) {
                    convertedLicenceNumberByteArray[i] = rawLicenceNumberByteArray[i];
                } else {
                    convertedLicenceNumberByteArray[i] = (byte)(convertedLicenceNumberByteArray[i - 1] ^ rawLicenceNumberByteArray[i]);
                }
            }

            return convertedLicenceNumberByteArray;
        }

        /// <summary>
        /// XORing neighbouring converted bytes cancels the shared prefix, since (A^B)^A = B; only
        /// the converted input is read, so the loop direction does not matter.
        /// </summary>
        private byte[] GetRawLicenceNumberByteArray(byte[] convertedLicenceNumberByteArray) {
            byte[] rawLicenceNumberByteArray = new byte[convertedLicenceNumberByteArray.Length];

            for (int i = convertedLicenceNumberByteArray.Length - 1; i >= 0; i--) {
                if (i != 0) {
                    rawLicenceNumberByteArray[i] = (byte)(convertedLicenceNumberByteArray[i] ^ convertedLicenceNumberByteArray[i - 1]);
                } else {
                    rawLicenceNumberByteArray[i] = convertedLicenceNumberByteArray[i];
                }
            }

            return rawLicenceNumberByteArray;
        }
        #endregion private methods

        private void ParseLicenceNumber(string licenceNumber) {
            // Hyphens anywhere are removed, so grouped forms decode the same as the plain 18
            // characters.
            licenceNumber = licenceNumber.Replace("-", "");
            // add last 2 zeros at the end of the string (due to fact that last (last 10 bits)) inside parameter "random"
            licenceNumber = licenceNumber + "CC";

            // With the two padding characters, 20 characters give 20*5/8 = 12 bytes; 18 alone
            // would give 11, and byte 11 could not be reached.
            byte[] convertedLicenceNumberByteArray = Base32_2.FromBase32String(licenceNumber);
            byte[] rawLicenceNumberByteArray = GetRawLicenceNumberByteArray(convertedLicenceNumberByteArray);

            // delete last 2 zeros (last 10 bits)
            rawLicenceNumberByteArray[11] = (byte)(rawLicenceNumberByteArray[11] & 3);

            // The mask above keeps the two random bits of byte 11; its upper six bits, zero at
            // creation, come back mixed with padding and chaining, and would otherwise break the
            // check-byte comparison.
            BitArray bitArray = new BitArray(rawLicenceNumberByteArray);

            if (ComputeCrc(rawLicenceNumberByteArray) != rawLicenceNumberByteArray[0]) {
                throw new Exception("CRC (computed/licenceNumber): " + ComputeCrc(rawLicenceNumberByteArray) + "/" + rawLicenceNumberByteArray[0]);
            }

            LicenceId = GetIntegerValueFromBitArray(bitArray, 8, 24);
            // The type is decoded before the date bits because IsExpirationTypeA depends on it.
            LicenceType = (LicenceType)GetIntegerValueFromBitArray(bitArray, 32, 4);
            LicenceNumberVersion = GetIntegerValueFromBitArray(bitArray, 36, 4);
            ComputersCount = GetIntegerValueFromBitArray(bitArray, 40, 10);

            if (IsExpirationTypeA) {
                // Expiration (optional): Date In YMD Format
                int Year = (int)GetIntegerValueFromBitArray(bitArray, 56, 7) + 2000;
                int Month = (int)GetIntegerValueFromBitArray(bitArray, 63, 4);
                int Day = (int)GetIntegerValueFromBitArray(bitArray, 67, 5);

                // A decoded month of 0 or 13-15, or a day beyond the month's length, makes the
                // DateTime constructor throw before the range checks run.
                Expiration = new DateTime(Year, Month, Day);
            } else { // optional validity period "Move validity date to GPS licence"
                ValidityYears = GetIntegerValueFromBitArray(bitArray, 56, 7);
                ValidityMonths = GetIntegerValueFromBitArray(bitArray, 63, 4);
                ValidityDays = GetIntegerValueFromBitArray(bitArray, 67, 5);
            }

            VarCode = GetIntegerValueFromBitArray(bitArray, 72, 8);

            GetIntegerValueFromBitArray(bitArray, 80, 10);
        }
    }
}
