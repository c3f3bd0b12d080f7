/*
 * Moves a block vertically so it tracks a water gate, one unit below the gate's relative height
 * but never lower than the top of the cube beneath it. When the level changes, the link-detection
 * positions of the block's cubes are first set to the final height. A coroutine then glides the
 * transform to that height and tells the laser path monitor once it arrives. Saved state is only
 * the transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloatingBlock : MonoBehaviour, IWaterLevel, LevelController.ILevelEntity
{
    /// <summary>
    /// Looked up on the first level change and kept afterwards; null means nothing below, so no
    /// floor clamp applies.
    /// </summary>
    private NavigationCube m_LowerCube;

    public void InitWaterLevel(WaterGate waterGate)
    {
        Vector3 pos = transform.position;
        // Example: a gate relative height of 3.0 puts the block at y 2.0.
        pos.y = waterGate.RelativeHeight - 1.0f;
        transform.position = pos;

        NavigationCube cube = GetComponent<NavigationCube>();
        if (cube != null)
        {
            cube.PositionUsedByLinkDetection = transform.position;
        }
    }

    public void OnWaterLevelChanged(WaterGate waterGate)
    {
        float targetHeight = waterGate.RelativeHeight - 1.0f;

        if (m_LowerCube == null)
        {
            m_LowerCube = NavigationCube.GetCubeByCubeAndDir(GetComponent<NavigationCube>(), NavigationCube.Direction.DOWN);
        }

        NavigationCube cube = GetComponent<NavigationCube>();
        if (cube != null)
        {
            if (GetComponent<LaserPathMonitor>())
            {
                GetComponent<LaserPathMonitor>().UpdateBeforeChange(true);
            }

            if (m_LowerCube != null)
            {
                // Example: lower cube at y 0, CubeHeight 1, gate height 0.5 gives a target of
                // -0.5, which is raised to 1.
                if (targetHeight <= m_LowerCube.transform.position.y + GlobalParameters.CubeHeight)
                {
                    targetHeight = m_LowerCube.transform.position.y + GlobalParameters.CubeHeight;
                }
            }

            Vector3 potentialPos = transform.position;
            potentialPos.y = targetHeight;

            // Link detection is set to the destination before the block moves, so links resolve
            // against where it will rest.
            cube.PositionUsedByLinkDetection = potentialPos;
			
            NavigationCube[] allCubes = GetComponentsInChildren<NavigationCube>();
            foreach (NavigationCube potentialCube in allCubes)
            {
                if (potentialCube == cube)
                {
                    continue;
                }
                // Every child cube except the block's own goes one cube height above the target.
                Vector3 nextCubePos = potentialPos;
                nextCubePos.y += GlobalParameters.CubeHeight;
                potentialCube.PositionUsedByLinkDetection = nextCubePos;
            }
            
        }

        StartCoroutine(UpdateWaterLevel(waterGate));
    }

    private IEnumerator UpdateWaterLevel(WaterGate waterGate)
    {
        while (true)
        {
            Vector3 pos = transform.position;
            float currentHeight = transform.position.y;

            // The target is recomputed each frame, so a gate change mid-move redirects the block.
            float targetHeight = waterGate.RelativeHeight - 1.0f;
            if (m_LowerCube != null && targetHeight <= m_LowerCube.transform.position.y + GlobalParameters.CubeHeight)
            {
                targetHeight = m_LowerCube.transform.position.y + GlobalParameters.CubeHeight;
            }

            // A step of Time.deltaTime moves the block one unit per second.
            float height = Mathf.MoveTowards(currentHeight, targetHeight, Time.deltaTime);

            pos.y = height;
            transform.position = pos;

            if (Mathf.Approximately(height, targetHeight))
            {
                pos.y = targetHeight;
                transform.position = pos;

                if (GetComponent<LaserPathMonitor>())
                {
                    GetComponent<LaserPathMonitor>().UpdateAfterChange(true, true, true);
                }
				
                yield break;
            }

            yield return null;
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        LevelController.StateData state = new LevelController.StateData();
        state.RecordTransformData("transform", transform);

        return state;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        stateData.ApplyToNativeTransform("transform", transform);
    }
}
