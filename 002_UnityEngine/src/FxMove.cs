/*
 * Moves this object along a quadratic Bezier curve. SetPos puts it at the start, samples the
 * curve, then runs Move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxMove : MonoBehaviour {
    private Vector3[] linepointList;

    void Start() {

    }

    void Update() {
    }

    public void SetPos(Vector3 pos1, Vector3 pos2, Vector3 pos3) {
        transform.position = pos1;
        linepointList = BezierUtils.GetBeizerPointList(pos1, pos2, pos3, 30);
        StartCoroutine(Move());
    }

    public IEnumerator Move() {
        for (int i = 0; i < linepointList.Length - 1; i++) {
            // Lerp with t = 1 returns linepointList[i + 1], so each step jumps to the next sample.
            transform.position = Vector3.Lerp(linepointList[i], linepointList[i + 1], 1);
            yield return new WaitForSeconds(0.005f);
        }
    }

}
