/*
 * Declares state enums for vehicle occupancy, the stages of a player getting into and out of a
 * car, and the stages of mounting a bike.
 */
using UnityEngine;
using UnityEngine.UI;


public enum VehicleStatus
{

    EmptyOff,
    EmptyOn,
    AI,
    Player

}

public enum PlayerCarStatus
{
    Idle,
    OpenDoor,
    inCar,
    RollDoor,
    Sit,
    OutCar,
    CloseDoor

}



public enum PlayerBikeStatus
{
    Idle,
    GettingOn,
    Sit,
    GettingOff,
}

#pragma warning restore 0618
#pragma warning restore 0649
