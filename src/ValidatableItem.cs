/*
 * Identifies and orders the editor's validatable items and defines their common base.
 * ValidatableId names either a field or a bundle, and VIFItemOrderComparer orders ids by the
 * ancestor depth of the items they map to, then by id. ValidatableItem holds the shared state
 * (update and validation flags, attached controls, collected diagnostics) and the Update, Validate
 * and ClearState cycle, leaving the data-specific work to subclasses. ValidatableItemToolTip
 * assembles an item's tooltip from its base text, a product-type note, its default and collected
 * diagnostics, and a common addendum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace XmlVifEditor
{
    /// <summary>
    /// Each constructor sets exactly one of FieldId and BundleId and leaves the other Unassigned;
    /// the text methods check FieldId first.
    /// </summary>
    public struct ValidatableId : IComparable
    {
        public readonly VIFId FieldId;
        public readonly BundleId BundleId;

        private const string m_BadIdText = "<unassigned>";

        /// <summary>
        /// Field ids give the enum name. Bundle ids give the short name from BundleInfo settings,
        /// where FullIdString gives the long name.
        /// </summary>
        public string IdString()
        {
            if (FieldId != VIFId.Unassigned)
            {
                return ToString();
            }

            if (BundleId != BundleId.Unassigned)
            {
                return BundleInfo.Settings(BundleId).ShortName;
            }

            return m_BadIdText;
        }

        public string FullIdString()
        {
            if (FieldId != VIFId.Unassigned)
            {
                return ToString();
            }

            if (BundleId != BundleId.Unassigned)
            {
                return BundleInfo.Settings(BundleId).LongName;
            }

            return m_BadIdText;
        }

        public ValidatableId(VIFId id)
        {
            FieldId = id;
            BundleId = BundleId.Unassigned;
        }

        public ValidatableId(BundleId type)
        {
            FieldId = VIFId.Unassigned;
            BundleId = type;
        }

        /// <summary>
        /// True only when neither part is assigned.
        /// </summary>
        public bool Unset()
        {
            return FieldId == VIFId.Unassigned && BundleId == BundleId.Unassigned;
        }

        /// <summary>
        /// Returns the string representing the ID.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (FieldId != VIFId.Unassigned)
            {
                return FieldId.ToString();
            }

            if (BundleId != BundleId.Unassigned)
            {
                return BundleId.ToString();
            }

            return m_BadIdText;
        }

        public bool IsTheSameAs(ValidatableId rhs)
        {
            return FieldId == rhs.FieldId && BundleId == rhs.BundleId;
        }

        /// <summary>
        /// Orders by BundleId first, then by FieldId. Two field ids both carry BundleId Unassigned,
        /// so they fall through to FieldId enum order; a bundle id and a field id are ordered by
        /// their BundleId values alone.
        /// </summary>
        public int CompareTo(ValidatableId other)
        {
            if (BundleId != other.BundleId)
            {
                return BundleId.CompareTo(other.BundleId);
            }

            return FieldId.CompareTo(other.FieldId);
        }

        /// <summary>
        /// A null argument sorts before this id; any non-null argument that is not a ValidatableId
        /// makes the cast throw InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object val)
        {
            if (val == null)
            {
                return 1;
            }

            return CompareTo((ValidatableId)val);
        }
    }

    /// <summary>
    /// Items with fewer ancestors come first, and equal depths fall back to ValidatableId ordering;
    /// for example, an item with one ancestor sorts before one with two.
    /// </summary>
    internal class VIFItemOrderComparer : Comparer<ValidatableId>
    {
        private readonly Dictionary<ValidatableId, ValidatableItem> Items;
        public VIFItemOrderComparer(Dictionary<ValidatableId, ValidatableItem> items)
        {
            Items = items;
        }

        public override int Compare(ValidatableId x, ValidatableId y)
        {
            // An id missing from the dictionary gives -1, whichever argument it is.
            if (!Items.TryGetValue(x, out ValidatableItem xItem))
            {
                return -1;
            }
            if (!Items.TryGetValue(y, out ValidatableItem yItem))
            {
                return -1;
            }


            if (xItem.Ancestors.Count != yItem.Ancestors.Count)
            {
                return xItem.Ancestors.Count.CompareTo(yItem.Ancestors.Count);
            }

            return x.CompareTo(y);
        }
    }

    public abstract class ValidatableItem
    {
        public bool CheckingRequiredStatus { get; set; } = false;
        /// <summary>
        /// While true, AddDiagnosticMessage keeps diagnostics in IsValidDiagnosticMessages; while
        /// false, they are dropped.
        /// </summary>
        public bool CheckingValidationStatus { get; set; } = false;
        public ValidatableId Id { get; }
        public bool ComponentLevel { get; }
        /// <summary>
        /// Must be set before IsDescendantOf or VIFItemOrderComparer read it, since both use it
        /// without a null check.
        /// </summary>
        public List<ValidatableId> Ancestors { get; set; }
        public DependencyGroup DependencyGroup { get; set; }
        public BundleId BundleType { get; }
        public DataBundle Container { get; set; }
        /// <summary>
        /// Read by ValidatableItemToolTip, so diagnostics gathered during validation end up in the
        /// tooltip.
        /// </summary>
        public List<Diagnostic> IsValidDiagnosticMessages { get; } = new List<Diagnostic>();

        /// <summary>
        /// An optional hook that Update runs when the item is required; when it is null, Update
        /// only refreshes the display for a required item.
        /// </summary>
        protected Action<ValidatableItem> UpdateFunc { get; set; } = null;

        /// <summary>
        /// Product types are stored as given; ValidateAllowedProductTypes is a separate check.
        /// </summary>
        protected ValidatableItem(ValidatableId id, bool componentLevel, long[] allowedProductTypes,
            BundleId bundleType, DataBundle container)
        {
            Id = id;
            ComponentLevel = componentLevel;
            AllowedProductTypes = allowedProductTypes;
            BundleType = bundleType;
            Container = container;
        }

        public ValidatableItem(VIFId id, bool componentLevel, long[] allowedProductTypes,
            BundleId bundleType, DataBundle container)
            : this(new ValidatableId(id), componentLevel, allowedProductTypes, bundleType, container)
        {
        }

        public ValidatableItem(BundleId type, bool componentLevel, long[] allowedProductTypes,
            BundleId bundleType, DataBundle container)
            : this(new ValidatableId(type), componentLevel, allowedProductTypes, bundleType, container)
        {
        }

        public void ClearToolTip()
        {
            if (Controls == null)
            {
                return;
            }

            Controls.ClearToolTip();
        }

        public string IdString() { return Id.IdString(); }
        public string FullIdString() { return Id.FullIdString(); }

        public bool IsDescendantOf(ValidatableId id)
        {
            return Ancestors.Contains(id);
        }

        public bool HasBeenUpdated { get; set; } = false;

        public virtual bool HasBeenValidated { get; set; } = false;

        protected void CallUpdateFunc()
        {
            UpdateFunc?.Invoke(this);
        }

        /// <summary>
        /// A required item runs UpdateFunc and a non-required one is cleared; either way the
        /// display is refreshed and HasBeenUpdated is set, which ClearState resets.
        /// </summary>
        public virtual void Update(bool isRequired)
        {
            if (isRequired)
            {
                CallUpdateFunc();
            }
            else
            {
                Clear();
            }

            UpdateDisplay();
            HasBeenUpdated = true;
        }

        public virtual void Validate()
        {
            bool isRequired = IsRequired();

            // Runs at most once between ClearState calls, only for required items, and skips items
            // that belong to a DependencyGroup.
            if (isRequired && !HasBeenValidated && DependencyGroup == null)
            {
                UpdateDisplay(isRequired, IsValid());
                HasBeenValidated = true;
            }
        }

        public ControlInterface Controls { get; set; } = null;

        /// <summary>
        /// Used to force the display to up updated.
        /// </summary>
        public void UpdateDisplay()
        {
            // A non-required item is shown as invalid without calling IsValid; both calls pass
            // false, so no diagnostics are made here.
            bool isRequired = IsRequired(false);
            UpdateDisplay(isRequired, isRequired ? IsValid(false) : false);
        }

        public abstract bool IsRequired(bool makeDiagnostic = false);
        public abstract bool IsValid(bool makeDiagnostic = true);

        public abstract void Clear();
        public abstract List<Diagnostic> AppendDefaultDiagnostic();
        public abstract void UpdateDisplay(bool isreq, bool isvalid);
        public abstract void Initialize(IDescendentBuilder builder);

        public virtual void SetOnChange(bool yes = true)
        {
        }

        public abstract ValidatableItem MakeCopy(DataBundle container);

        public void AddDiagnosticMessage(Diagnostic diagnostic)
        {
            // Null diagnostics, and any added while CheckingValidationStatus is false, are
            // dropped.
            if (diagnostic != null && CheckingValidationStatus)
            {
                IsValidDiagnosticMessages.Add(diagnostic);
            }
        }

        public void AddDiagnosticMessage(string formatStr, bool succeeded, bool outputOnSuccess = false, bool outputOnNotRequired = false, params object[] arguments)
        {
            AddDiagnosticMessage(new Diagnostic(formatStr, this, succeeded, outputOnSuccess, outputOnNotRequired, arguments));
        }

        /// <summary>
        /// Resets both flags, so the next Update and Validate pass acts on this item again.
        /// </summary>
        public void ClearState()
        {
            HasBeenUpdated = false;
            HasBeenValidated = false;
        }

        /// <summary>
        /// The tooltip on the new controls is rebuilt at once so it reflects this item.
        /// </summary>
        protected virtual void InitializeControls(ControlInterface controls)
        {
            Controls = controls;

            if (Controls != null)
            {
                Controls.UpdateToolTip(this);
            }
        }

        protected long[] AllowedProductTypes { get; set; } = null;

        protected void ValidateAllowedProductTypes(long[] types)
        {
            // Throws when no type is given, or when any value is not one of the port product,
            // cable or re-timer constants.
            if (types == null || types.Count() == 0)
            {
                throw new VIFEditBadArgumentsException(string.Format("Field {0} must belong to at least one VIF_Product_Type.", Id));
            }

            foreach (long type in types)
            {
                switch (type)
                {
                    case Value.PortProduct:
                    case Value.Cable:
                    case Value.Retimer:
                        continue;
                    default:
                        throw new VIFEditBadArgumentsException(string.Format("Field {0} has invalid VIF_Product_Type: {1}.", Id, type));
                }
            }
        }

        public bool IsAllowedProductType()
        {
            // With no container or no VIF, the lookup uses -1, the unset product type, which
            // passes only if -1 appears in AllowedProductTypes.
            return AllowedProductTypes.Contains(Container?.VIF?.VIF_Product_Type ?? -1);
        }


        #region Control Proxies
        public void UpdateToolTip()
        {
            if (Controls != null)
            {
                Controls.UpdateToolTip(this);
            }
        }
        #endregion Control Proxies

        public void AttachControl(ControlInterface controls)
        {
            // The old controls are detached first, with change handling and their handler turned
            // off, so they stop acting on this item before the new ones start up.
            if (Controls != null)
            {
                SetOnChange(false);
                Controls.DeactivateHandler();
            }

            Controls = controls;

            if (Controls != null)
            {
                StartupControl(Controls);
            }
        }

        public abstract void StartupControl(ControlInterface control);
        public abstract string TextOutput(int indentCount);
        public abstract void AppendToXml(XmlElement elt);
        public abstract bool ParseXml(XmlElement elt, XmlNamespaceManager nsmgr);
        public abstract bool IsEmpty();
    }

    /// <summary>
    /// Used to set custom tooltips on each item.
    /// </summary>
    public class ValidatableItemToolTip : FieldToolTip
    {
        private ValidatableItem Item { get; }
        /// <summary>
        /// The base text is the item's id; a null item is then rejected with an exception before
        /// any content is added.
        /// </summary>
        public ValidatableItemToolTip(ValidatableItem item, string baseText)
            : base(item?.Id.ToString())
        {
            Item = item ?? throw new VIFEditBadArgumentsException("Internal error: ValidatableItemToolTip - NULL item");
            AppendTextBlock(baseText, true, true);

            {
                // Added only once a product type is chosen. The note is collapsed normally and,
                // through NotRequiredVisibility, shows in italics only when the item's allowed
                // types exclude the current one.
                if (item.Container.VIF.VIF_Product_Type != NumericOption.Unselected.Value)
                {
                    Diagnostic diagnostic = new Diagnostic("This field cannot be accessed by {0}s.", item, item.IsAllowedProductType(), false, true, VIF.VifComponentName[item.Container.VIF.VIF_Product_Type])
                    {
                        Visibility = System.Windows.Visibility.Collapsed,
                        NotRequiredVisibility = item.IsAllowedProductType() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible,
                        NotRequiredFontStyle = System.Windows.FontStyles.Italic
                    };
                    AddToToolTip(diagnostic);
                }
            }

            // Tooltip content order: base text, the product-type note, the item's default
            // diagnostics, the collected validation diagnostics, then the common addendum.
            AppendDefaultDiagnostic();

            foreach (Diagnostic diagnostic in item.IsValidDiagnosticMessages)
            {
                AddToToolTip(diagnostic);

            }
            AppendTextBlock(VIFDefs.ToolTipAddendum, true, true);
        }

        private void AppendDefaultDiagnostic()
        {
            // A null list from the item means there are no default diagnostics to add.
            List<Diagnostic> diagnostics = Item.AppendDefaultDiagnostic();
            if (diagnostics != null)
            {
                foreach (Diagnostic diagnostic in diagnostics)
                {
                    AddToToolTip(diagnostic);
                }
            }
        }

        protected void AppendTextBlock(string text, bool success, bool showOnSuccess, bool onlyShowWhenRequired = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Each non-empty line becomes its own diagnostic. onlyShowWhenRequired is inverted
            // into the outputOnNotRequired argument, so lines from AppendTextBlockWhenRequired are
            // marked not to show when the item is not required.
            string[] lines = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Diagnostic diagnostic;
            foreach (string line in lines)
            {
                diagnostic = new Diagnostic(line, Item, success, showOnSuccess, !onlyShowWhenRequired);
                AddToToolTip(diagnostic);
            }
        }

        protected void AppendTextBlockWhenRequired(string text, bool success, bool showOnSuccess)
        {
            AppendTextBlock(text, success, showOnSuccess, true);
        }

        protected void AddToToolTip(Diagnostic diagnostic)
        {
            if (diagnostic != null)
            {
                Panel.Children.Add(diagnostic.MakeTextBlock());
            }
        }
    }
}
