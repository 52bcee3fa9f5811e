/*
 * Describes an item by its id, its direct parents and a settable ancestor list.
 */
using System.Collections.Generic;

namespace XmlVifEditor
{
    public interface IDescendentBuilder
    {
        ValidatableId Id { get; }
        List<ValidatableId> Parents { get; }
        List<ValidatableId> Ancestors { get; set; }
    }
}
