/*
 * Enums for a lane direction and a traffic state, both numbered from one.
 */
using UnityEngine;


    public enum WayMove{
        Center = 1,
        Right = 2,
        Left = 3
    }

    public enum TrafficMode{
        Go = 1,
        Wait = 2,
        Stop = 3
    }
