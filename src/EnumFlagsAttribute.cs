/*
 * Empty marker attribute; Unity inspector drawers can target fields tagged with it.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() { }
}
