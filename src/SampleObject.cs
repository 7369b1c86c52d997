/*
 * Plain data holder with settable string, float, Guid and Vector3 properties and no behaviour.
 */
using System;
using UnityEngine;

public class SampleObject
{
    public string StringProperty { get; set; }
    public float FloatProperty { get; set; }
    public Guid GuidProperty { get; set; }
    public Vector3 VectorProperty { get; set; }
}
