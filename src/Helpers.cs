/*
 * Sets the named layer on a transform's object and on every descendant, recursively.
 */
using UnityEngine;
public class Helpers {

    public static void ChangeLayersRecursively(Transform trans, string name){

        trans.gameObject.layer = LayerMask.NameToLayer(name);
        foreach(Transform child in trans){
            ChangeLayersRecursively(child, name);
        }

    }
}
