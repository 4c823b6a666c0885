/*
 * Hands out random facts from a fixed list without repeating one until all have been shown.
 * GetRandomFact picks a random index from a pool of unused indices and removes it; when the pool
 * is empty it is refilled with every index. The pool is static, so the cycle carries on across
 * calls for as long as the type stays loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public static class InterestingFacts
{
	static readonly string[] _facts = 
	{
		"Canadians say 'sorry' so much that a law was passed in 2009 declaring that an apology can’t be used as evidence of admission to guilt.",
		"Back when dinosaurs existed, there used to be volcanoes that were erupting on the moon.",
		"If a Polar Bear and a Grizzly Bear mate, their offspring is called a “Pizzy Bear”.",
		"There were two AI chatbots created by Facebook to talk to each other, but they were shut down after they started communicating in a language they made for themselves.",
		"A single strand of Spaghetti is called a “Spaghetto”.",
		"Hershey’s Kisses are named that after the kissing sound the deposited chocolate makes as it falls from the machine on the conveyor belt.",
		"If you cut down a cactus in Arizona, you’ll be penalized up to 25 years in jail. It is similar to cutting down a protected tree species.",
		"The Buddha commonly depicted in statues and pictures is a different person entirely. The real Buddha was actually incredibly skinny because of self-deprivation.",
		"In Colorado, USA, there is still an active volcano. It last erupted about the same time as the pyramids were being built in Egypt.",
		"Fruit stickers are edible, though the same with any fruit, washing prior to eating is recommended. The glue used for them is regulated by the FDA.",
		"The flashes of colored light you see when you rub your eyes are called “phosphenes”.",
		"At birth, a baby panda is smaller than a mouse.",
		"Forrest Fenn, an art dealer and author, hid a treasure chest in the Rocky Mountains worth over 1 million dollars. It still has not been found.",
		"The tongue is the only muscle in one’s body that is attached from one end.",
		"The Lego Group is the world’s most powerful brand. There are more Lego minifigures than there are people on Earth.",
		"The Roman – Persian wars are the longest in history, lasting over 680 years. They began in 54 BC and ended in 628 AD.",
		"Elvis was originally blonde. He started coloring his hair black for an edgier look. Sometimes, he would touch it up himself using shoe polish.",
		"Octopuses and squids have beaks. The beak is made of keratin – the same material that a bird’s beak, and our fingernails are made of.",
		"75% of the world’s diet is produced from just 12 plant and five different animal species.",
		"The original Star Wars premiered on just 32 screens across the U.S. in 1977. This was to produce buzz as the release widened to more theaters.",
		"The largest Japanese population outside of Japan stands at 1.6 million people who live in Brazil.",
	};

	/// <summary>
	/// Indices into _facts not yet returned in the current cycle.
	/// </summary>
	static List<int> _factsUnchosen = new List<int>();
	
	public static string GetRandomFact()
	{
		if (_factsUnchosen == null || _factsUnchosen.Count == 0)
		{
			if (_factsUnchosen == null)
				_factsUnchosen = new List<int>();
			// After a refill the first pick can repeat the last fact of the previous cycle, since
			// every index returns to the pool.
			RegenerateUnchosenFacts();
		}

		// The int upper bound is exclusive: with pool [0, 1, 2] and rand 1, the method returns
		// fact 1 and leaves [0, 2].
		int rand = UnityEngine.Random.Range(0,_factsUnchosen.Count);
		string toReturn = _facts[_factsUnchosen[rand]];

		// Removes by position, not by value, since rand indexes the pool.
		_factsUnchosen.RemoveAt(rand);
		
		return toReturn;
	}

	static void RegenerateUnchosenFacts()
	{
		// The refill appends, so it relies on the pool being empty when called.
		for (int i = 0; i < _facts.Length; i++)
		{
			_factsUnchosen.Add(i);
		}
	}
	
}
