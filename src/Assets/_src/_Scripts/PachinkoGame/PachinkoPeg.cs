/*
 * A peg is a bare PachinkoPegGroupObject with a cached transform.
 */
using UnityEngine;

public class PachinkoPeg : PachinkoPegGroupObject 
{
}
