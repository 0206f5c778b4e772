/*
 * Holds the inspector settings for a burning platform: the coal mesh and material, coal density,
 * size and position ranges, a fire prefab with its own density, a length, and a regenerate toggle.
 * The component runs in edit mode as well as play mode.
 */
using UnityEngine;

namespace SBM.Objects.World5
{
    [ExecuteInEditMode]
    public class BurningPlatform : MonoBehaviour
    {
        [Header("Coals generation")]
        [SerializeField] private Mesh CoalsMesh = null;
        [SerializeField] private Material CoalsMaterial = null;
        [SerializeField] private float CoalsPerSquareMeter;
        [SerializeField] private float MinCoalSize;
        [SerializeField] private float MaxCoalSize;
        [SerializeField] private float MinCoalYPos = 0;
        [SerializeField] private float MaxCoalYPos = 0;
        [SerializeField] private float MinCoalZPos;
        [SerializeField] private float MaxCoalZPos;
        
        [Header("Fire")]
        [SerializeField] private GameObject FirePrefab = null;
        [SerializeField] private float FiresPerSquareMeter;
        
        [Header("Generation")]
        [SerializeField] private float length = 1;
        [SerializeField] private bool regenerateNow = false;
    }
}
