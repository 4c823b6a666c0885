/*
 * Voices for TTSProvider.Inworld, numbered 0 to 21 in alphabetical order with explicit values, so
 * a name can be added without renumbering stored ones.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public enum InworldVoices
{
    Alex = 0,

    Ashley = 1,

    Craig = 2,

    Deborah = 3,

    Dennis = 4,

    Dominus = 5,

    Edward = 6,

    Elizabeth = 7,

    Hades = 8,

    Heitor = 9,

    Julia = 10,

    Maite = 11,

    Mark = 12,

    Olivia = 13,

    Pixie = 14,

    Priya = 15,

    Ronald = 16,

    Sarah = 17,

    Shaun = 18,

    Theodore = 19,

    Timothy = 20,

    Wendy = 21
}
