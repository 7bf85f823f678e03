/*
 * Declares a class with no members, holding no state or behavior.
 */
using UnityEngine;


public class BonusGameModel
{
}
