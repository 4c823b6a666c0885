/*
 * Builds random surnames from three text assets that Awake loads once: line lists of first names,
 * surname syllables and affixes. A surname has two or three syllables and starts with a capital
 * unless the affix rule turns that off. About one time in ten an affix goes in front.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class NameGenerator : MonoBehaviour
{
    [SerializeField]
    private TextAsset _firstNameDatabase;
    [SerializeField]
    private TextAsset _lastNameSyllableDatabase;
    [SerializeField]
    private TextAsset _affixDatabase;

    private List<string> _firstNames = new List<string>();
    private List<string> _lastNameSyllables = new List<string>();
    private List<string> _affixes = new List<string>();

    private void Awake()
    {
        FilterLists();
    }

    private void FilterLists()
    {
        string textContent = _firstNameDatabase.text.Trim();
        //Filter the first names database
        _firstNames = textContent.Split('\n').ToList().Distinct().ToList();

        //Trim the entries
        for(int i = 0; i < _firstNames.Count; i++)
        {
            _firstNames[i] = _firstNames[i].Trim();
        }

        textContent  = _lastNameSyllableDatabase.text.Trim();
        
        //Filter the last names database
        _lastNameSyllables = textContent.Split('\n').Select(s => s.Trim()).Distinct().ToList();

        // Affix lines lose only line breaks, not spaces, because a space or hyphen inside an affix
        // affects casing later.
        textContent = _affixDatabase.text.TrimEnd('\r', '\n');

        //Filter the last name affixes
        _affixes = textContent.Split('\n').Select(s => s.TrimEnd('\r')).Distinct().ToList();
    }


    public string GetRandomLastName()
    {
        string firstName = _firstNames[Random.Range(0, _firstNames.Count)];
        string firstNameCasedProperly = firstName.Substring(0, 1).ToUpper();
        firstName = firstNameCasedProperly + firstName.Substring(1, firstName.Length - 1);

        //Generate a random last name.
        int numSyllables = Random.Range(2, 4);

        int numSyllablesGenerated = 0;
        string lastName = "";

        // numSyllables comes from Random.Range(2, 4), whose int form excludes 4, so the loop
        // appends 2 or 3 syllables, and repeats are allowed.
        while(numSyllablesGenerated < numSyllables)
        {
            lastName += _lastNameSyllables[Random.Range(0, _lastNameSyllables.Count)];
            numSyllablesGenerated++;
        }

        //Generate a prefix or suffix
        bool addAffix = Random.Range(0, 10) < 1;
        
        // An affix is added when Random.Range(0, 10) returns 0, so 1 in 10. An affix with no space
        // or hyphen leaves the surname lowercase 1 time in 3; any other affix keeps the capital.
        bool properlyCaseLastName = true;
        string affix = "";
        if (addAffix)
        {
            affix = _affixes[Random.Range(0, _affixes.Count)];
            if(!affix.Contains(" ") && !affix.Contains("-"))
            {
                properlyCaseLastName = Random.Range(0, 3) >= 1;
            }
        }

        if (properlyCaseLastName)
        {
            // The capital letter is held in firstName here; a one-letter surname is left
            // unchanged.
            firstName = lastName.Substring(0, 1).ToUpper();
            if (lastName.Length > 1)
            {
                lastName = firstName + lastName.Substring(1, lastName.Length - 1);
            }
        }

        if (addAffix)
        {
            // Prepended with no separator, so any space or hyphen comes from the affix text
            // itself.
            lastName = affix + lastName;
        }
        
        return lastName;
    }
}
