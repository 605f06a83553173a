/*
 * Links a string ID to a GameObjectGroup in the active Scene2d, looking it up by name the first
 * time it is needed. GroupIDProvider supplies the active scene's group names as choices and wraps
 * a chosen name in a new GroupID.
 */
using System;

namespace CalteRia.Scene;

using System.Collections;
using System.Collections.Generic;
using Attributes;

[SyrirenSerializable]
public class GroupID : CollectionIDString
{
    private GameObjectGroup _group;

    public GroupID() { }

    public GroupID(string id) : base(id) { }

    public override string ID
    {
        get => base.ID;
        set
        {
            // Drop the cached group so the next GetGroup looks it up again under the new name.
            _group = null;
            base.ID = value;
            RaisePropertyChanged(nameof(ID));
        }
    }

    public GameObjectGroup GetGroup()
    {
        if (!IsEmpty)
        {
            if (_group == null)
            {
                // A null result is not cached, so the lookup repeats on each call until a group
                // with that name exists.
                _group = Scene2d.Active.GetGroupByName(ID);
            }
    
            return _group;
        }
        return null;
    }
}    

public class GroupIDProvider : CollectionIDStringProvider
{
    public override CollectionIDString CreateID(CollectionIDString source, string id)
    {
        return new GroupID(id);
    }

    public override IEnumerable<string> GetValues(CollectionIDString source)
    {
        var vals = new List<string>();
        foreach (var o in Scene2d.Active.Groups)
            vals.Add(o.Name);
        return vals;
    }

    public override bool IsIDTypeSupported(Type type)
    {
        return typeof(GroupID).IsAssignableFrom(type);
    }
}
