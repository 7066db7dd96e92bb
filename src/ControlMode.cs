/*
 * Defines two control modes, simple and touch, numbered from one.
 */
using UnityEngine;
using UnityEngine.UI;

public enum ControlMode
{
    simple = 1,
    touch = 2
}

#pragma warning restore 0618
