/*
 * Records a UTC timestamp and reports whether more than a set number of seconds has passed since
 * it; Reset restamps it to the current time.
 */
using UnityEngine;

public class FixedTimeCheckIn
{
    public System.DateTime lastCheckIn;
    public float secondsToCheckIn = 1f;


    public FixedTimeCheckIn(int secondsToCheckIn = 1)
    {
        lastCheckIn = System.DateTime.UtcNow;
        this.secondsToCheckIn = secondsToCheckIn;
    }

    public bool ShouldCheckIn()
    {

        // The test is strictly greater, so with 1 second an elapsed time of exactly 1.0 still
        // returns false.
        if ((System.DateTime.UtcNow - lastCheckIn).TotalSeconds > secondsToCheckIn)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void Reset()
    {
        lastCheckIn = System.DateTime.UtcNow;
    }
}
