/*
 * Reads the rigidbody property and adds a component by its string name.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    void Start()
    {
        var body = rigidbody;
        gameObject.AddComponent("Rigidbody");
    }
}
