/// <summary>
/// Holds build constants; the nested Git class exposes commit, branch, tag and version values as
/// string constants.
/// </summary>
class ThisAssembly
{
    /// <summary>
    /// Instance constructor with no state; every member is static or const.
    /// </summary>
    public ThisAssembly()
    {
    }

    /// <summary>
    /// Provides access to Git commit data.
    /// </summary>
    public static class Git
    {
        /// <summary>
        /// Determines whether the working directory is dirty i.e. contains modified files.
        /// </summary>
        public const string IsDirtyString = /* #DIRTYLITERAL#*/"";
        /// <summary>
        /// The Git repository URL, or <see langword="null"/> if unavailable.
        /// </summary>
        public const string RepositoryUrl = /* #REPOSITORYURLLITERAL#*/"https://git.example/product/modelflow.git"/* #END#*/;
        /// <summary>
        /// The name of the current branch.
        /// </summary>
        public const string Branch = /* #BRANCHLITERAL#*/"HEAD"/* #END#*/;
        /// <summary>
        /// The abbreviated commit hash.
        /// </summary>
        public const string Commit = /* #HASHLITERAL#*/"fac24e9"/* #END#*/;
        /// <summary>
        /// The commit hash.
        /// </summary>
        public const string Sha = /* #SHALITERAL#*/"fac24e9f7fa5e7c7b61eaf10c8290f0bd65d0751"/* #END#*/;
        /// <summary>
        /// The commit date.
        /// </summary>
        public const string CommitDate = /* #COMMITDATELITERAL#*/"2024-11-19T09:51:20+01:00"/* #END#*/;
        /// <summary>
        /// The number of commits ahead of the base version.
        /// </summary>
        public const string Commits = /* #COMMITSLITERAL#*/"0"/* #END#*/;
        /// <summary>
        /// The latest tag.
        /// </summary>
        public const string Tag = /* #TAGLITERAL#*/"20241119.V1.0"/* #END#*/;
        /// <summary>
        /// The base tag.
        /// </summary>
        public const string BaseTag = /* #BASETAGLITERAL#*/"20241119.V1.0"/* #END#*/;

        /// <summary>
        /// The base version information derived from the <see cref="BaseTag"/>.
        /// </summary>
        public static class BaseVersion
        {
            /// <summary>
            /// The major version number.
            /// </summary>
            public const string Major = /* #BASEVERSIONMAJORLITERAL#*/"1"/* #END#*/;
            /// <summary>
            /// The minor version number.
            /// </summary>
            public const string Minor = /* #BASEVERSIONMINORLITERAL#*/"0"/* #END#*/;
            /// <summary>
            /// The patch version number.
            /// </summary>
            public const string Patch = /* #BASEVERSIONPATCHLITERAL#*/"0"/* #END#*/;
        }

        /// <summary>
        /// The SemVer 2.0 calculated based on commits, tags, branch name and the assembly build configuration.
        /// </summary>
        public static class SemVer
        {
            /// <summary>
            /// The major version number.
            /// </summary>
            public const string Major = /* #SEMVERMAJORLITERAL#*/"1"/* #END#*/;
            /// <summary>
            /// The minor version number.
            /// </summary>
            public const string Minor = /* #SEMVERMINORLITERAL#*/"0"/* #END#*/;
            /// <summary>
            /// The patch version number.
            /// </summary>
            public const string Patch = /* #SEMVERPATCHLITERAL#*/"0"/* #END#*/;

            /// <summary>
            /// The label for this version.
            /// </summary>
            public const string Label = /* #SEMVERLABELLITERAL#*/""/* #END#*/;

            /// <summary>
            /// The label for this version with a leading dash.
            /// </summary>
            public const string DashLabel = /* #SEMVERDASHLABELLITERAL#*/""/* #END#*/;

            /// <summary>
            /// The source of the version, either blank or "Tag".
            /// </summary>
            public const string Source = /* #SEMVERSOURCELITERAL#*/"Tag"/* #END#*/;
        }

        /// <summary>
        /// Retrieves whether <see cref="IsDirtyString"/> has been set to true or false if the project directory have uncommitted changes.
        /// </summary>
        public static bool IsDirty
        {
            // Computed on each read from the constant, so nothing is cached and the result never
            // changes at run time.
            get
            {
                // An empty or unparsable IsDirtyString makes TryParse fail, so IsDirty is false
                // rather than throwing; only a literal that parses as true gives true.
                var result = bool.TryParse(IsDirtyString, out var isDirty);
                // Both parts are needed: when TryParse fails isDirty is already false, but the
                // check keeps the meaning tied to a successful parse.
                return result && isDirty;
            }
        }
    }
}
