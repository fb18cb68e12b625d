using System;

#pragma warning disable

/// <summary>
/// Build-time source control constants; all members are compile-time literals.
/// </summary>
internal class ThisAssembly {
    public ThisAssembly() { }
    public static class Git {
        /// <summary>
        /// An empty string fails bool.TryParse, so IsDirty then reads false.
        /// </summary>
        public const System.String IsDirtyString = "";

        public const System.String RepositoryUrl = "https://git.example/modelflow.git";

        public const System.String Branch = "HEAD";

        public const System.String Commit = "fac24e9";

        public const System.String Sha = "fac24e9f7fa5e7c7b61eaf10c8290f0bd65d0751";

        public const System.String CommitDate = "2024-11-19T09:51:20+01:00";

        /// <summary>
        /// Commits beyond the base tag, as a string.
        /// </summary>
        public const System.String Commits = "0";

        public const System.String Tag = "20241119.V1.0";

        public const System.String BaseTag = "20241119.V1.0";

        /// <summary>
        /// True only when IsDirtyString parses as the literal true, case-insensitive; anything
        /// unparseable gives false.
        /// </summary>
        public static System.Boolean IsDirty
        { 
          get { 
            bool value;
            return bool.TryParse(IsDirtyString, out value) && value; } }
            /// <summary>
            /// Version parts are strings, not numbers; parse them before comparing.
            /// </summary>
            public static class BaseVersion {
                /// <summary>The value of the MSBuild <c>GitBaseVersionMajor</c> property.</summary>
                public const System.String Major = "1";

                /// <summary>The value of the MSBuild <c>GitBaseVersionMinor</c> property.</summary>
                public const System.String Minor = "0";

                /// <summary>The value of the MSBuild <c>GitBaseVersionPatch</c> property.</summary>
                public const System.String Patch = "0";
            }

            /// <summary>
            /// An empty Label and DashLabel mean no prerelease suffix, and Source records that the
            /// version came from a tag.
            /// </summary>
            public static class SemVer {
                /// <summary>The value of the MSBuild <c>GitSemVerMajor</c> property.</summary>
                public const System.String Major = "1";

                /// <summary>The value of the MSBuild <c>GitSemVerMinor</c> property.</summary>
                public const System.String Minor = "0";

                /// <summary>The value of the MSBuild <c>GitSemVerPatch</c> property.</summary>
                public const System.String Patch = "0";

                /// <summary>The value of the MSBuild <c>GitSemVerLabel</c> property.</summary>
                public const System.String Label = "";

                /// <summary>The value of the MSBuild <c>GitSemVerDashLabel</c> property.</summary>
                public const System.String DashLabel = "";

                /// <summary>The value of the MSBuild <c>GitSemVerSource</c> property.</summary>
                public const System.String Source = "Tag";
            }
        }
    }
    #pragma warning restore
