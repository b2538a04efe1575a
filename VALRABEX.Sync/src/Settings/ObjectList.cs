/*
 * An untyped list of objects that adds no members to List<Object>.
 */
using System;
using System.Collections.Generic;

namespace VALRABEX.Sync.Settings
{
    public class ObjectList : List<Object>
    {
    }
}
