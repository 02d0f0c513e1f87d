/*
 * Returns the base or red GameObject for an index, taken from two arrays assigned in the
 * Inspector.
 */
using UnityEngine;

public class GridCard : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_objListBingoBase;
    [SerializeField]
    private GameObject[] m_objListBingoRed;
    private void Start()
    {
    }
    private void Update()
    {
    }
    /// <summary>
    /// The index is not checked; a value out of range throws IndexOutOfRangeException.
    /// </summary>
    public GameObject getBase(int nMasuIdx)
    {
        return this.m_objListBingoBase[nMasuIdx];
    }
    public GameObject getRed(int nMasuIdx)
    {
        return this.m_objListBingoRed[nMasuIdx];
    }
}
