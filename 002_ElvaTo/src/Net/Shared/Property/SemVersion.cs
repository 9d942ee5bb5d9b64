/*
 * Wraps a Semver version together with the number of dot-separated parts it was written with.
 * Comparisons look only as deep as the shorter of the two part counts. The implicit string
 * conversion goes through Parse, and the static Compare and the operators all go through
 * CompareTo. A null version sorts below any version, and two nulls compare equal.
 */
using System;
using System.Linq;
using Semver;

namespace Net.Shared.Property
{
    /// <summary>
    /// A version number compared by semantic-version precedence; parsing and precedence come from
    /// the Semver package. A version written with fewer parts stands for all the versions it
    /// starts: "2.0" matches 2.0.1, so "2.0.1" &lt;= "2.0" holds while "2.0.1" &gt; "2.0.0".
    /// Strings convert implicitly.
    /// </summary>
    public sealed class SemVersion : IComparable<SemVersion>, IComparable
    {
        private readonly Semver.SemVersion _version;
        private readonly int _parts;

        private SemVersion(Semver.SemVersion version, int parts)
        {
            _version = version;
            _parts = parts;
        }

        public static SemVersion Parse(string version)
        {
            // Counts the dots before any prerelease or build suffix, so "2.0-beta" has 2 parts and
            // "1.2.3+x" has 3.
            var parts = version.Split('-', '+')[0].Count(c => c == '.') + 1;
            return new SemVersion(Semver.SemVersion.Parse(version, SemVersionStyles.Any), parts);
        }

        public static implicit operator SemVersion(string version) => version == null ? null : Parse(version);

        public int CompareTo(SemVersion other)
        {
            if (other == null)
                return 1;
            var parts = Math.Min(_parts, other._parts);
            // Full precedence, prerelease tags included, applies only when both sides have at
            // least three parts.
            if (parts >= 3)
                return _version.ComparePrecedenceTo(other._version);
            var major = _version.Major.CompareTo(other._version.Major);
            // With one part, the major number decides alone; otherwise the minor number breaks a
            // major tie. For example, "2.0" against "2.0.1" uses 2 parts, both numbers are equal,
            // and the result is 0.
            return major != 0 || parts < 2 ? major : _version.Minor.CompareTo(other._version.Minor);
        }

        public int CompareTo(object obj) => CompareTo(obj as SemVersion);

        public static int Compare(SemVersion a, SemVersion b) => a == null ? (b == null ? 0 : -1) : a.CompareTo(b);

        public static bool operator <(SemVersion a, SemVersion b) => Compare(a, b) < 0;
        public static bool operator >(SemVersion a, SemVersion b) => Compare(a, b) > 0;
        public static bool operator <=(SemVersion a, SemVersion b) => Compare(a, b) <= 0;
        public static bool operator >=(SemVersion a, SemVersion b) => Compare(a, b) >= 0;

        public override string ToString() => _version.ToString();
    }
}
