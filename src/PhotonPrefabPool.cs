/*
 * Declares interfaces for objects synchronized through a PhotonStream and for pools that create
 * and destroy prefab instances by id.
 */
using System.Diagnostics;
using ExitGames.Client.Photon;
using UnityEngine;
using Debug = UnityEngine.Debug;


public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

#pragma warning disable 1591 // no xml comments for interface methods.
public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}
#pragma warning restore 1591
