/*
 * A component whose Start and Update methods both do nothing.
 */
using UnityEngine;

public class XLoginAlremex : MonoBehaviour {

	void Start() {	

	}

	void Update() {

	}
}
