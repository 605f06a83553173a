/*
 * Comparison operators for network find queries: equality, ordering, distance, and set membership
 * or containment tests.
 */
using System.Diagnostics.CodeAnalysis;
using CalteRia.System.Input;

namespace CalteRia.System.Networking
{
    public enum NetworkFindComparion
    {
        Equal,
        Notequal,
        Greaterthan,
        Greaterthanorequal,
        Lessthan,
        Lessthanorequal,
        Distance,
        Anyof,
        Notanyof,
        Oneof,
        Notoneof,
        Contains
    }
}
