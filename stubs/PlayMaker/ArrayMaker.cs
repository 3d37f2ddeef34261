// Stand-in for PlayMaker's ArrayMaker add-on: PlayMakerHashTableProxy, a named Hashtable on a GameObject,
// filled in Awake from the Inspector's key list paired by index with its sprite list.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerHashTableProxy : MonoBehaviour
{
    public string referenceName = "";
    public List<string> preFillKeyList = new List<string>();
    public List<Sprite> preFillSpriteList = new List<Sprite>();
    public Hashtable _hashTable;
    public Hashtable hashTable { get { return _hashTable; } }

    void Awake()
    {
        _hashTable = new Hashtable();
        for (int i = 0; i < preFillKeyList.Count; i++)
            _hashTable[preFillKeyList[i]] = i < preFillSpriteList.Count ? preFillSpriteList[i] : null;
    }
}
