/*
 * Spawns the selected car during Awake at the object tagged with spawnAreaTag and keeps references
 * to its main parts for other code. The prefab is the gamePrefab of GameManager's carDatas entry
 * for SelectedCar, placed at the spawn point plus spawnPointOffset. Each part that cannot be found
 * is logged as an error and left null. Without a spawn area, nothing is spawned.
 */
using UnityEngine;

public class VehicleManager : SingletonBehaviour<VehicleManager> {
  public Transform spawnPoint;
  public string spawnAreaTag = "Spawn Area";

  public Vector3 spawnPointOffset = new Vector3( 0, 0.5f, 0 );

  public VehicleParent vp;
  public Rigidbody rb;
  public Transform centerOfMass;
  public Transform frontCar;
  public Transform InCar;

  void Awake () {
    GameObject spawnArea = GameObject.FindGameObjectWithTag( spawnAreaTag );
    spawnPoint = spawnArea ? spawnArea.transform : null;

    if( spawnPoint ) {
      // The car takes the spawn point's rotation, but the offset is added in world space and is
      // not rotated with it.
      GameObject GO = Instantiate( GameManager.Instance.carDatas[ GameManager.Instance.SelectedCar ].gamePrefab,
                                  spawnPoint.position + spawnPointOffset,
                                  spawnPoint.rotation ) as GameObject;

      vp = GO.GetComponent<VehicleParent>();

      if( !vp ) Debug.LogError( "Not found 'VehicleParent'!!!" );

      rb = GO.GetComponent<Rigidbody> ();

      if( !rb ) Debug.LogError( "Not found 'Rigidbody'!!!" );

      // A plain name without a path searches only the car's direct children.
      centerOfMass = GO.transform.FindChild( "com" );

      if( !centerOfMass ) Debug.LogError( "Not found 'com'!!!" );

      frontCar = GO.transform.FindChild( "frontCar" );

      if( !frontCar ) Debug.LogError( "Not found 'frontCar'!!!" );

      InCar = GO.transform.FindChild( "inCar" );

      if( !InCar ) Debug.LogError( "Not found 'InCar'!!!" );

    } else {
      Debug.LogError( "Not found 'SpawnArea'!!!" );
    }
  }
}
