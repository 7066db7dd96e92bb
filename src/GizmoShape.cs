/*
 * Defines two gizmo shape choices, cube and sphere, as an enum.
 */
using FFmpeg.AutoGen;

public enum GizmoShape
{
    Cube,
    Sphere
}
