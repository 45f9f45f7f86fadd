/*
 * Holds check-constraint items in a typed collection and keeps the object passed in as its owner.
 * The constructor takes its item class from the default held in the Db unit. The typed accessors
 * cast the base collection's items to TCheckConstraint, so an item of any other class reads as
 * null.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;
using Elrevia.Delphi;
namespace Elrevia.Vcl
{
[TUnitName("Elrevia.Vcl.Db")]
public class TCheckConstraints: TCollection
{
internal MarshalByRefObject FOwner;
internal TCheckConstraint GetItem(int Index)
{
// Using "as" gives null instead of throwing when the stored item is not a TCheckConstraint.
TCheckConstraint result = base.GetItem(Index) as TCheckConstraint;
return result;
}
internal void SetItem(int Index, TCheckConstraint Value)
{
base.SetItem(Index, Value);
}
protected internal override MarshalByRefObject GetOwner()
{
// The owner is whatever was passed to the constructor and may be null.
MarshalByRefObject result = FOwner;
return result;
}
/// <summary>
/// The default is read on each call, so a changed default affects only collections built
/// afterwards.
/// </summary>
protected internal static TCheckConstraint.CheckConstraintClass GetCheckConstraintClass()
{
TCheckConstraint.CheckConstraintClass result = Vcl.Units.Db.DefaultCheckConstraintClass;
return result;
}
public TCheckConstraints(MarshalByRefObject Owner) : base((TCollectionItem.ItemClassRef) GetCheckConstraintClass())
{
    FOwner = Owner;
}
public TCheckConstraint Add()
{
TCheckConstraint result = base.Add() as TCheckConstraint;
return result;
}
[IndexerName("Items")]
[Browsable(false)]
public TCheckConstraint this[int Index]
{
get
{
    TCheckConstraint result = GetItem(Index);
    return result;
}
set
{
    SetItem(Index, value);
}
}
static TCheckConstraints()
{
    // Runs the Db unit's static initializer first, so its fields are initialized before any
    // constructor reads the default class.
    RuntimeHelpers.RunClassConstructor(typeof(Vcl.Units.Db).TypeHandle);
}
}
}
