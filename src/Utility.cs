/*
 * Declares the ColorChoices and DebugTag enums and a DebugThis method taking a tag and message.
 */
using UnityEngine;

public class Utility {

    public enum ColorChoices
    {
        Yellow,Green,Blue,Red,Null
    }

    public enum DebugTag
    {
        Garvilio,
        Melnefen,
        Eldetra,
        Jalrano
    }


    public void DebugThis(DebugTag dt, string stg) {

        if (dt == DebugTag.Jalrano) {
        }
    }
}
