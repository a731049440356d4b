/*
 * Picks a random pair of distinct airports as a mission's start and finish. Both indices are -1
 * until GenerateMission succeeds. With fewer than two airports the constructor logs an error and
 * generation leaves them at -1.
 */
using UnityEngine;

public class Mission
{
    private int airportsCount;
    public string[] airportNames = new string[] { "Freedom Island", "Green Island", "Whale Island" };

    public Mission(int airportsCount)
    {
        
        this.airportsCount = airportsCount;
        startPointIndex = -1;
        finishPointIndex = -1;
        if (airportsCount < 2)
        {
            Debug.LogError("Аэропортов должно быть больше одного!");
            return;
        }
    }

    public int startPointIndex { get; set; }
    public int finishPointIndex { get; set; }
    
    public void GenerateMission()
    {
        if (airportsCount < 2)
        {
            return;
        }
        // Integer Random.Range excludes the upper bound, so indices run from 0 to airportsCount -
        // 1. The finish is redrawn until it differs from the start: with 3 airports and start 1,
        // the finish ends as 0 or 2.
        startPointIndex = Random.Range(0, airportsCount);
        do
        {
            finishPointIndex = Random.Range(0, airportsCount);
        } while (finishPointIndex == startPointIndex);
    }
}
