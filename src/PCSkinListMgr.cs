/*
 * Serves skin prefabs from two arrays indexed in parallel, one for menus and one for gameplay;
 * GetCount reports only the menu array's length.
 */
using UnityEngine;

public class PCSkinListMgr : MonoBehaviour
{
    public GameObject[] _mainMenuPCPrefabs;
    public GameObject[] _inGamePCPrefabs;

    public PCSkinListMgr()
    {
        
    }

    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {

    }
    
    public int GetCount()
    {
        return _mainMenuPCPrefabs.Length;
    }

    public GameObject GetMainMenuPCSkinPrefab(int idx)
    {
        return _mainMenuPCPrefabs[idx];
    }

    public GameObject GetInGamePCSkinPrefab(int idx)
    {
        return _inGamePCPrefabs[idx];
    }
}
