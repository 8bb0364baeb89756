/*
 * Chooses one prefab per base slot and instantiates the chosen set once. indexArray holds the
 * prefab index for each slot; it is filled randomly, zeroed, or parsed from a dash-separated
 * string such as "0-2-1", and Serialize writes that same format back. Start must run before any
 * filling because it allocates indexArray. Loading instantiates each chosen prefab, registers
 * competitor sites and tower-site cameras, and only after all bases exist has BattleTowerSite scan
 * and load sites.
 */
using UnityEngine;

public class BaseLoader : MonoBehaviour
{
    /// <summary>
    /// Each entry lists the alternative prefabs for one base slot.
    /// </summary>
    public BaseArray[] bases;

    public int[] indexArray { get; private set; }
    /// <summary>
    /// Keeps the bases from being instantiated a second time.
    /// </summary>
    private bool hasLoaded = false;

    // Use this for initialization
    void Start ()
    {
        indexArray = new int[bases.Length];
	}

    // Update is called once per frame
    void Update()
    {
        // With debug keys on, Right Shift plus 1–4 cycles bases 0–3. This only changes indexArray
        // and schedules a save; bases already in the scene stay as they are.
        if (CapGameManager.instance && CapGameManager.instance.debugKeys)
        {
            if (Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    IncrementBase(0);
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    IncrementBase(1);
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    IncrementBase(2);
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    IncrementBase(3);
                }

            }
        }
    }

    void IncrementBase(int index)
    {
        indexArray[index]++;
        // Wraps around: with three prefabs, index 2 goes to 3 and then to 0.
        indexArray[index] = indexArray[index] % bases[index].prefabs.Length;
        CapGameManager.ScheduleSave();
    }

    private void LoadRandomBases()
    {
        RandomizeBasePrefabIndexes();  
        // Round-trips through Serialize so the random path reuses Deserialize's parsing and
        // loading.
        Deserialize(Serialize());
    }

    public void RandomizeBasePrefabIndexes()
    {
        // Reseeds Unity's global Random from the millisecond part of the clock (0–999), which also
        // affects any other Random user.
        Random.seed = System.DateTime.Now.Millisecond;

        // CREATE ARRAY OF RANDOM PREFAB INDEXES  --------
        int numZeroIndexes = 0;
        for (int i = 0; i < bases.Length; i++)
        {
            indexArray[i] = Random.Range(0, bases[i].prefabs.Length);
            if (indexArray[i] == 0)
            {
                numZeroIndexes++;
            }
        }

        // When three or more slots drew 0, every zero slot moves to 1; for example [0,0,2,0]
        // becomes [1,1,2,1].
        if (numZeroIndexes >= 3)
        {
            for (int i = 0; i < bases.Length; i++)
            {
                if (indexArray[i] == 0)
                {
                    indexArray[i] = indexArray[i] + 1;
                }
            }
        }
    }

    public void LoadDefaultBases()
    {
        for (int i = 0; i < bases.Length; i++)
        {
            indexArray[i] = 0;
        }
        LoadBasesFromIndexes();
    }

    private void LoadBasesFromIndexes()
    {
        if (hasLoaded)
        {
            Debug.LogError("BaseLoader::LoadBasesFromIndexes - attempting to load already loaded bases!");
            return;
        }
        hasLoaded = true;
        for (int baseIndex = 0; baseIndex < bases.Length; baseIndex++)
        {
            int prefabToLoad = indexArray[baseIndex];

            GameObject temp = (GameObject)Instantiate(bases[baseIndex].prefabs[prefabToLoad]);
            BattleManager.materialSwitcher.AddTargetObject(temp);


            for (int j = 0; j < temp.transform.childCount; j++)
            {

                if (temp.transform.GetChild(j).name.Contains("CompetitorSite"))
                {
                    string result = temp.transform.GetChild(j).name.Replace("CompetitorSite", string.Empty);
                    // A child named "CompetitorSite3" leaves "3", which fills competitorSites[2].
                    // The rest of the name must parse as an integer or int.Parse throws.
                    int index = int.Parse(result) - 1;
                    CapGameManager.instance.competitorSites[index] = temp.transform.GetChild(j).gameObject;
                }
                BattleTowerSite towerSite = temp.transform.GetChild(j).GetComponent<BattleTowerSite>();
                if (towerSite)
                {
                    // Tower site buttons are set to take input through the main camera.
                    towerSite.GetComponent<ButtonIn3D>().inputCamera = ViewManager.staticMainCamera;
                }
            }
        }
        // Runs after every base is instantiated, so the scan sees every site.
        BattleTowerSite.ScanForSites();
        BattleTowerSite.LoadPrefabsIntoSites();
    }

    public string Serialize()
    {
        string returnString = string.Empty;
        for (int i = 0; i < bases.Length; i++)
        {
            returnString += indexArray[i].ToString();
            if (i < bases.Length - 1)
            {
                returnString += '-';
            }

        }
        return returnString;
    }

    public void Deserialize(string dataString)
    {
        // An empty string, "ENDLIST" or a wrong count all fall back to random bases. Otherwise
        // "1-0-2" with three bases sets [1,0,2], and empty entries are skipped, so "1--0-2" also
        // parses.
        if (dataString == string.Empty)
        {
            Debug.LogError ("BaseLoader Deserialize - EMPTY STRING!  Generating new random bases");
            LoadRandomBases();
        }
        else if (dataString.Contains("ENDLIST"))
        {
            Debug.Log ("BaseLoader Deserialize - No bases found.  Generating new random."); 
            LoadRandomBases();
        }
        else
        {
            string[] dataBlocks = dataString.Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (dataBlocks.Length != bases.Length)
            {
                Debug.LogError("BaseLoader Deserialize - incorrect " + dataBlocks.Length + " indexes in string for " + bases.Length + " bases ---> " + dataString);
                Debug.Log("BaseLoader Deserialize - generating new bases");
                LoadRandomBases();
            }
            else
            {
                // get base array indexes from string
                for (int i = 0; i < dataBlocks.Length; ++i)
                {
                    indexArray[i] = int.Parse(dataBlocks[i]);
                }

                LoadBasesFromIndexes();
            }

        }
    }

    //=======================================================
    [System.Serializable]
    public class BaseArray
    {
        /// <summary>
        /// Alternatives for one slot; indexArray picks which one is instantiated.
        /// </summary>
        public GameObject[] prefabs;
    }
}
