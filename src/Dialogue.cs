/*
 * Declares two enums: five action kinds and three spatial axes.
 */
using UnityEngine;

public enum ActionType
{
    Activate, Deactivate, Toggle, Rotate, Move
}

public enum Axis
{
    X, Y, Z
}
