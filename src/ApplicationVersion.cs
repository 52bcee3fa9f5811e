/*
 * Identifies an application either by a free-text description or by vendor, name and version
 * number. ToString prints a non-empty description as it stands and otherwise joins vendor, name
 * and version with spaces. IsTheSameAs compares two instances field by field, but falls back to
 * comparing their printed text when only one side has a description.
 */
namespace XmlVifEditor
{
    public class ApplicationVersion
    {
        public string Vendor { get; }

        public string Name { get; }

        public VersionNumber Version { get; }

        public string Description { get; }

        public ApplicationVersion(string description)
        {
            Description = description;
        }

        public ApplicationVersion(string vendor, string name, VersionNumber version)
        {
            Vendor = vendor;
            Name = name;
            Version = version;
        }

        /// <summary>
        /// A null source yields an instance with no description, vendor or name and an empty
        /// VersionNumber. Version is built fresh from the source's version, so its lists are copies
        /// and are not shared with the source.
        /// </summary>
        public ApplicationVersion(ApplicationVersion rhs)
        {
            if (rhs != null)
            {
                Description = rhs.Description;
                Vendor = rhs.Vendor;
                Name = rhs.Name;
            }

            Version = new VersionNumber(rhs?.Version);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? $"{Vendor} {Name} {Version}" : Description;
        }

        public bool IsTheSameAs(ApplicationVersion rhs)
        {
            if (rhs == null)
            {
                return false;
            }

            // When only one side has a description, the description is matched against the other's
            // printed form. For example, "X Y 1.2" equals vendor "X", name "Y", version 1.2.
            if ((Description == null && rhs.Description != null) ||
                (Description != null && rhs.Description == null))
            {
                return ToString() == rhs.ToString();
            }

            if (Description != rhs.Description)
            {
                return false;
            }

            if (Vendor != rhs.Vendor)
            {
                return false;
            }

            if (Name != rhs.Name)
            {
                return false;
            }

            // Two equal descriptions are the same version; Version is null after the
            // description-only constructor.
            if (Description == null && !Version.IsTheSameAs(rhs.Version))
            {
                return false;
            }

            return true;
        }
    }
}
