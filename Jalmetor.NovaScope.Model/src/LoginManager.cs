/*
 * Tracks which user type is logged in and checks passwords against login settings and device
 * identification settings. User and Admin passwords are compared as salted SHA-256 Base64 hashes
 * stored in the login settings. Admin also accepts a day-based challenge code, and Root accepts
 * only that code. The code is built from the serial number, a yyyyMMdd day stamp, the first
 * Ethernet MAC address and a fixed secret, then hashed with SHA-256 and CRC-32. Password changes
 * build a new LoginSettings copy and assign it back, and failed User attempts are throttled by
 * blocking the calling thread.
 */
namespace Jalmetor.NovaScope.Model
{
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Manager for logging in.  OLd tyme software security
    /// </summary>
    public class LoginManager
    {
        private readonly SettingReference<LoginSettings> loginSettings;
        private readonly SettingReference<DeviceIdentificationResults> settingReference;
        /// <summary>
        /// Counts failures since the last successful login; it is reset on success and otherwise
        /// only appears in log messages.
        /// </summary>
        private int failedLoginCounter;
        /// <summary>
        /// MinValue means no failure since the last success; it makes the first throttle wait in
        /// TryLogin negative, so that wait is clamped to zero.
        /// </summary>
        private DateTime lastFailedLogin = DateTime.MinValue;

        /// <summary>
        /// Either reference may be null, and handlers are subscribed only when it is not, but every
        /// member that reads Setting needs the matching reference to be non-null.
        /// </summary>
        public LoginManager(SettingReference<LoginSettings> loginSettings, SettingReference<DeviceIdentificationResults> settingReference)
        {
            this.loginSettings = loginSettings;
            this.settingReference = settingReference;

            if (loginSettings != null)
            {
                this.loginSettings.SettingChanged += (_, _) => { this.loginSettings.Update(); };
            }

            if (settingReference != null)
            {
                this.settingReference.SettingChanged += (_, _) => { this.settingReference.Update(); };
            }
        }

        public bool CanLoginBeTurnedOn => (FactorySettings.Instance.IsNovaScopeApplication);

        /// <summary>
        /// Stays false whenever the factory application flag is off, whatever the stored
        /// IsLoginTurnedOn value.
        /// </summary>
        public bool IsLoginRequired => this.CanLoginBeTurnedOn && this.loginSettings.Setting.IsLoginTurnedOn;

        public bool IsUserLoggedIn => this.LoggedInUser != ELoginUserType.None;

        /// <summary>
        /// True when login is off or when any user type other than None is logged in, so a Root
        /// login also satisfies it.
        /// </summary>
        public bool IsUserLoggedInIfRequired => !this.IsLoginRequired || this.IsUserLoggedIn;

        public bool IsLoggedInAsAdmin => this.LoggedInUser == ELoginUserType.Admin;

        public ELoginUserType LoggedInUser { get; private set; }

        /// <summary>
        /// A failed attempt leaves LoggedInUser at its previous value, so a failure does not log
        /// out the current user.
        /// </summary>
        public bool TryLogin(ELoginUserType loginType, string password)
        {
            bool success = this.VerifyCredentials(loginType, password);

            if (success)
            {
                this.LoggedInUser = loginType;
                this.failedLoginCounter = 0;
                this.lastFailedLogin = DateTime.MinValue;

                PerformLog($"User {loginType} logged in successfully");
            }
            else
            {
                // Only User attempts are delayed, but Admin and Root failures still set
                // lastFailedLogin, so a User failure right after an Admin failure also waits.
                if (loginType == ELoginUserType.User)
                {
                    var timeSpan = DateTime.Now - this.lastFailedLogin;
                    // The wait fills up a 20 second gap since the previous failure, e.g. a failure
                    // 5 s after the last one sleeps 15 s, while one 30 s later gives -10 s, which
                    // is clamped to zero.
                    var sleepTime = TimeSpan.FromSeconds(20) - timeSpan;

                    System.Threading.Thread.Sleep(sleepTime.TotalSeconds > 0 ? sleepTime : TimeSpan.Zero);
                }

                this.failedLoginCounter++;
                // Set after the sleep, so the next gap is measured from the end of this attempt's
                // delay.
                this.lastFailedLogin = DateTime.Now;

                PerformLog($"User {loginType} failed to log in, failed logins: {this.failedLoginCounter}");
            }

            return success;
        }

        public void LogOut()
        {
            // Logs the previous user even when it is None.
            PerformLog($"User {this.LoggedInUser} logged out");

            this.LoggedInUser = ELoginUserType.None;
        }

        /// <summary>
        /// Only User and Admin have stored passwords; Root and None throw. The hash is stored, not
        /// the text, and a blank password hashes to an empty string.
        /// </summary>
        public void ChangePassword(ELoginUserType loginType, string password)
        {
            var loginSetting = new LoginSettings(this.loginSettings.Setting);

            switch (loginType)
            {
                case ELoginUserType.User:
                    loginSetting.UserPassword = PasswordEncrypt.EncryptString(password);
                    break;
                case ELoginUserType.Admin:
                    loginSetting.AdminPassword = PasswordEncrypt.EncryptString(password);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(loginType), loginType, null);
            }

            // Assigns a new object instead of editing the current Setting in place.
            this.loginSettings.Setting = loginSetting;
        }

        public void UnsetPasswords()
        {
            // After this, a null, empty or whitespace password matches for User and Admin, because
            // EncryptString maps such input to the same empty string.
            var loginSetting = new LoginSettings(this.loginSettings.Setting)
            {
                UserPassword = string.Empty,
                AdminPassword = string.Empty,
            };

            this.loginSettings.Setting = loginSetting;
        }

        /// <summary>
        /// Builds today's plain challenge text without the secret; the format is described at
        /// PasswordEncrypt.GetBasePassword.
        /// </summary>
        public string GetBasePassword(ELoginUserType loginType) => PasswordEncrypt.GetBasePassword(this.settingReference.Setting.SerialNumber, DateTime.Today.ToString("yyyyMMdd"), GetMacAddress(), loginType);

        internal static string GetMacAddress()
        {
            // Takes the first interface of Ethernet type in enumeration order; hyphen-separated
            // uppercase hex bytes are returned, or "invalid" when there is none.
            byte[]? macAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(nic => nic.GetPhysicalAddress().GetAddressBytes()).FirstOrDefault();

            string str = "invalid";

            if (macAddress != null)
            {
                str = BitConverter.ToString(macAddress);
            }

            return str;
        }

        /// <summary>
        /// None always yields false, and any value outside the enum throws.
        /// </summary>
        private bool VerifyCredentials(ELoginUserType loginType, string password)
        {
            bool passwordAgreement = false;
            string hashedPassword = PasswordEncrypt.EncryptString(password);

            switch (loginType)
            {
                case ELoginUserType.User:
                    passwordAgreement = hashedPassword == this.loginSettings.Setting.UserPassword;

                    break;
                case ELoginUserType.Admin:
                    // If the stored hash does not match, the plain password is compared with Admin
                    // challenge codes for eight days, today and the seven before. For example, on
                    // the 10th the codes for the 3rd through the 10th are valid.
                    passwordAgreement = hashedPassword == this.loginSettings.Setting.AdminPassword;

                    if (passwordAgreement)
                    {
                        break;
                    }

                    // password is accepting passwords from previous days
                    passwordAgreement = DateRange(DateTime.Today.AddDays(-7), DateTime.Today).Select(x =>
                        PasswordEncrypt.GenerateJalmetorChallengePassword(this.settingReference.Setting.SerialNumber, x.ToString("yyyyMMdd"), GetMacAddress(), "CHALLENGE_SECRET_PLACEHOLDER", ELoginUserType.Admin))
                            .ToArray().Contains(password);

                    break;
                case ELoginUserType.Root:
                    // Root has no stored password and accepts only today's code; the match is
                    // exact, so the uppercase hex must be entered as generated.
                    string generatedPassword = PasswordEncrypt.GenerateJalmetorChallengePassword(this.settingReference.Setting.SerialNumber, DateTime.Now.ToString("yyyyMMdd"), GetMacAddress(), "CHALLENGE_SECRET_PLACEHOLDER", ELoginUserType.Root);
                    passwordAgreement = password == generatedPassword;
                    break;
                case ELoginUserType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(loginType), loginType, null);
            }

            return passwordAgreement;
        }

        /// <summary>
        /// Writes at info level with the class name as a prefix.
        /// </summary>
        private static void PerformLog(string message) => Logger.Info("{0}: {1}", nameof(LoginManager), message);

        // Returns a range of dates from fromDate to toDate (including from and toDate)
        private static IEnumerable<DateTime> DateRange(DateTime fromDate, DateTime toDate)
            => Enumerable.Range(0, toDate.Subtract(fromDate).Days + 1).Select(d => fromDate.AddDays(d));

        /// <summary>
        /// This code is implemented in multiple places.  Jalmetor.NODT.SolutionControl.PasswordEncrypt (Web) and this one (WPF).
        /// This class is to be used synchronized across both programs.
        /// </summary>
        internal static class PasswordEncrypt
        {
            /// <summary>
            /// Counter used is fixed at 
            /// </summary>
            private const int CounterLength = 8;

            /// <summary>
            /// Appended after the password bytes in EncryptString, so changing it makes every
            /// stored hash stop matching.
            /// </summary>
            private static readonly byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            /// <summary>
            /// Returns the PasswordJalmetorChallenge. Everything in it is provided by a Jalmetor User/Admin to create a
            /// password
            /// </summary>
            /// <param name="serial"> Device SerialNumber. Found in Instrument File </param>
            /// <param name="challengeNumber"> This is a counter. currently DateTime yyyyMMdd </param>
            /// <param name="mac"> Mac address of the Device </param>
            /// <param name="userType"> The type of password to generate User|Admin </param>
            /// <returns> Base 64 encoded </returns>
            internal static string GetBasePassword(string serial, string challengeNumber, string mac, ELoginUserType userType)
            {
                // Returns "Invalid" when challengeNumber is not a decimal integer, whatever the
                // other inputs are.
                string baseString = "Invalid";

                if (long.TryParse(challengeNumber, out var challenge))
                {
                    // Rewrites the decimal number as uppercase hex padded to eight digits, e.g.
                    // 12345678 becomes "00BC614E", and the result is prefixed with the user type
                    // in upper case, such as "ADMIN".
                    string challengeWithLeadingZero = challenge.ToString($"X{CounterLength}");

                    baseString = userType.ToString().ToUpperInvariant() + serial + mac + challengeWithLeadingZero;
                }

                return baseString;
            }

            /// <summary>
            /// Encrypt input text with algorithm, to make is unreadable. Is hashed with a Salt
            /// </summary>
            /// <param name="plainText"></param>
            /// <returns></returns>
            internal static string EncryptString(string plainText)
            {
                // Null, empty or whitespace input returns an empty string. Otherwise the 32-byte
                // SHA-256 digest becomes 44 Base64 characters.
                var encrypted = string.Empty;

                if (!string.IsNullOrWhiteSpace(plainText))
                {
                    // Convert the plaintext string to a byte array.
                    byte[] buffer = Encoding.UTF8.GetBytes(plainText);

                    byte[] plainTextAndSalt = new byte[buffer.Length + Salt.Length];
                    Buffer.BlockCopy(buffer, 0, plainTextAndSalt, 0, buffer.Length);
                    Buffer.BlockCopy(Salt, 0, plainTextAndSalt, buffer.Length, Salt.Length);

                    byte[] encryptedBuffer;
                    using (var hash = new SHA256Managed())
                    {
                        encryptedBuffer = hash.ComputeHash(plainTextAndSalt);
                    }

                    // Convert the encrypted array to a base64 encoded string.
                    encrypted = Convert.ToBase64String(encryptedBuffer);
                }

                return encrypted;
            }

            /// <summary>
            /// Appends the secret to the base text; an "Invalid" base text is still hashed like any
            /// other.
            /// </summary>
            internal static string GenerateJalmetorChallengePassword(string serial, string challengeNumber, string mac, string secret, ELoginUserType userType)
                => GenerateJalmetorChallengePassword(GetBasePassword(serial, challengeNumber, mac, userType) + secret);

            /// <summary>
            /// The 64 lowercase hex characters of the SHA-256 digest are fed as ASCII text to
            /// CRC-32, and its 4 bytes give 8 hex digits, which are then upper-cased.
            /// </summary>
            internal static string GenerateJalmetorChallengePassword(string input) => CreateCrc32Hash(CreateSha2Hash(input)).ToUpperInvariant();

            internal static string CreateCrc32Hash(string input)
            {
                using var crc32 = new Crc32();
                var inputAsBytes = Encoding.ASCII.GetBytes(input);
                var hashBytes = crc32.ComputeHash(inputAsBytes);

                return string.Join(string.Empty, hashBytes.Select(x => x.ToString("x2")));
            }

            internal static string CreateSha2Hash(string input)
            {
                using var sha2 = SHA256.Create();

                // Encoding.ASCII replaces non-ASCII characters with '?', so serials or MACs that
                // differ only in such characters hash alike.
                var inputAsBytes = Encoding.ASCII.GetBytes(input);
                var hashBytes = sha2.ComputeHash(inputAsBytes);

                return string.Join(string.Empty, hashBytes.Select(x => x.ToString("x2")));
            }

            /// <summary>
            /// CRC-32 hash algorithm
            /// @see https://stackoverflow.com/questions/34720382/crc-32-algorithm-giving-wrong-checksum-what-is-wrong-with-my-code
            /// </summary>
            private sealed class Crc32 : HashAlgorithm
            {
                /// <summary>
                /// These settings are the common reflected CRC-32 parameters: this polynomial,
                /// all-ones seed and final XOR, and reflected input and output. With them,
                /// "123456789" gives CBF43926.
                /// </summary>
                private const uint DefaultPolynomial = 0x04C11DB7;
                private const uint DefaultSeed = 0xffffffff;
                /// <summary>
                /// Static cache shared by all instances, filled by the first default-parameter
                /// construction.
                /// </summary>
                private static uint[] defaultTable = Array.Empty<uint>();
                private readonly bool reflectIn;
                private readonly bool reflectOut;
                private readonly uint seed;
                private readonly uint[] table;
                private readonly uint xorOut;
                private uint hash;

                public Crc32() : this(DefaultPolynomial, DefaultSeed, 0xffffffff, true, true)
                {
                }

                private Crc32(uint polynomial, uint seed, uint xorOut = 0xffffffff, bool refIn = true, bool refOut = true)
                {
                    // The table and byte-order handling are written for little-endian machines
                    // only.
                    if (!BitConverter.IsLittleEndian)
                    {
                        throw new PlatformNotSupportedException("Not supported on Big Endian processors");
                    }

                    this.table = InitializeTable(polynomial, refIn);
                    // Initialize restores hash to this seed, so one instance can compute several
                    // hashes in sequence.
                    this.seed = this.hash = seed;
                    this.xorOut = xorOut;
                    this.reflectIn = refIn;
                    this.reflectOut = refOut;
                }

                public override int HashSize => 32;

                public override void Initialize() => this.hash = this.seed;

                /// <summary>
                /// Each block continues from the running hash, so input may arrive in several
                /// pieces.
                /// </summary>
                protected override void HashCore(byte[] array, int ibStart, int cbSize) => this.hash = CalculateHash(this.table, this.hash, array, ibStart, cbSize, this.reflectIn, this.reflectOut);

                protected override byte[] HashFinal()
                {
                    // Applies the final XOR, then emits the bytes most significant first so the
                    // hex text reads as the CRC value.
                    byte[] hashBuffer = UInt32ToBigEndianBytes(this.hash ^ this.xorOut);
                    this.HashValue = hashBuffer;
                    return hashBuffer;
                }

                private static uint[] InitializeTable(uint polynomial, bool refIn = true)
                {
                    // The cache is reused only for the default polynomial with reflected input,
                    // and only once it has been filled.
                    if (polynomial == DefaultPolynomial && defaultTable.Length != 0 && refIn)
                    {
                        return defaultTable;
                    }

                    uint[] createTable = new uint[256];
                    for (int i = 0; i < 256; i++)
                    {
                        // Reflected mode bit-reverses the index, moves it into the top byte, runs
                        // eight rounds of polynomial division, and reverses the 32-bit result
                        // back; index 0 always yields 0.
                        uint entry = refIn ? Reflect((uint)i, 8) : (uint)i;
                        entry <<= 24;

                        for (int j = 0; j < 8; j++)
                        {
                            uint msb = entry & 0x80000000;
                            entry <<= 1;
                            if (msb > 0)
                            {
                                entry ^= polynomial;
                            }
                        }

                        if (refIn)
                        {
                            entry = Reflect(entry, 32);
                        }

                        createTable[i] = entry;
                    }

                    if (polynomial == DefaultPolynomial && refIn)
                    {
                        defaultTable = createTable;
                    }

                    return createTable;
                }

                private static uint CalculateHash(uint[] table, uint seed, IList<byte> buffer, int start, int size, bool refIn = true, bool refOut = true)
                {
                    uint crc = seed;

                    if (refIn)
                    {
                        for (int i = start; i < start + size; i++)
                        {
                            // In reflected form the low byte of crc, XORed with the next input
                            // byte, selects the table entry.
                            crc = (crc >> 8) ^ table[buffer[i] ^ (crc & 0xffu)];
                        }
                    }
                    else
                    {
                        for (int i = start; i < start + size; i++)
                        {
                            // In non-reflected form the top byte of crc is used instead.
                            crc = (crc << 8) ^ table[buffer[i] ^ ((crc >> 24) & 0xffu)];
                        }
                    }

                    // Reflects only when exactly one of the two flags is set; with the defaults,
                    // both true, this is skipped.
                    if (refIn ^ refOut)
                    {
                        crc = Reflect(crc, 32);
                    }

                    return crc;
                }

                private static byte[] UInt32ToBigEndianBytes(uint uint32)
                {
                    // GetBytes returns machine order, so it is reversed on little-endian machines
                    // to get big-endian order.
                    var result = BitConverter.GetBytes(uint32);

                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(result);
                    }

                    return result;
                }

                /// <summary>
                /// Reverses the lowest bitNum bits and ignores higher ones, e.g. Reflect(0x01, 8)
                /// gives 0x80.
                /// </summary>
                private static uint Reflect(uint crc, int bitNum)
                {
                    uint i;
                    uint j = 1;
                    uint crcout = 0;

                    for (i = (uint)(1 << (bitNum - 1)); i > 0; i >>= 1)
                    {
                        if ((crc & i) > 0)
                        {
                            crcout |= j;
                        }

                        j <<= 1;
                    }

                    return crcout;
                }
            }
        }
    }
}
