/*
 * Base asset holding a card's question text and its right and left answers.
 */
using UnityEngine;
[CreateAssetMenu]
public class CardTextData : ScriptableObject
{
    public string question;
    public string rightAnswer;
    public string leftAnswer;

}
