/*
 * Varies snow particles by stepping through an ordered list of weather states. Prepare builds the
 * list by difficulty and picks a start: clear with a 0.65 chance, otherwise a random non-clear
 * state. After that, Update counts down a random 45–180 second timer and moves one state up or
 * down, unless a clear start was locked. Each state's Intensity scales emission up to
 * MaxIntensity, and its Speed lerps start speed between MinSpeed and MaxSpeed. Update does nothing
 * before Prepare.
 */
using System.Collections.Generic;
using General;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class WeatherSystem : ValvotixMonoBehaviour
    {
        //Variables

        #region Private Variables

        [SerializeField]
        ParticleSystem _snowParticles;

        private float _weatherTimer;

        const float MinWeatherTime = 45;
        const float MaxWeatherTime = 180;

        int _currentWeather;

        bool _lockWeather;
        #endregion

        #region Constants
        /// <summary>
        /// Particles per second at Intensity 1.
        /// </summary>
        const float MaxIntensity = 2000;
        const float MinSpeed = 5;
        const float MaxSpeed = 12;

        const float StartClearChance = 0.65f;
        /// <summary>
        /// Chance, after a clear start, that the weather is locked and never changes.
        /// </summary>
        const float StayClearChance = 0.75f;

        #endregion

        #region Weather States
        /// <summary>
        /// Each state property returns a new instance on every access.
        /// </summary>
        private WeatherState Clear => new WeatherState
        {
            Intensity = 0,
            Speed = 0
        };

        private WeatherState VeryMild => new WeatherState
        {
            Intensity = 0.05f,
            Speed = 0.1f
        };

        private WeatherState Mild => new WeatherState
        {
            Intensity = 0.1f,
            Speed = 0.15f
        };

        private WeatherState SomewhatMild => new WeatherState
        {
            Intensity = 0.15f,
            Speed = 0.2f
        };

        private WeatherState Medium => new WeatherState
        {
            Intensity = 0.2f,
            Speed = 0.4f
        };

        private WeatherState Increasing => new WeatherState
        {
            Intensity = 0.35f,
            Speed = 0.50f
        };

        private WeatherState Heavy => new WeatherState
        {
            Intensity = 0.5f,
            Speed = 0.65f
        };

        private WeatherState Thick => new WeatherState
        {
            Intensity = 0.75f,
            Speed = 0.75f
        };
        private WeatherState Blizzard => new WeatherState
        {
            Intensity = 1f,
            Speed = 1f
        };
        #endregion

        #region Private Methods

        private List<WeatherState> _possibleWeather;
        #endregion

        #region MonoBehaviour

        public void Prepare(int difficultyLevel)
        {
            // The list must be built first, since SetStartingWeather indexes into it.
            SetPossibleWeather(difficultyLevel);
            SetStartingWeather();
        }

        private void Update()
        {
            // Null until Prepare runs, so the timer does not start before then.
            if (_possibleWeather == null)
                return;

            // A locked clear start stays clear for the rest of the session.
            if (_lockWeather)
                return;

            WeatherTimer();
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Finalize the weather states list.
        /// Uses a if condition for each state so that the difficulty can be changed later on.
        /// </summary>
        /// <param name="difficultyLevel"></param>
        private void SetPossibleWeather(int difficultyLevel)
        {
            // The list runs from mildest to heaviest, and ChangeWeather depends on that order. It
            // holds 5 states at base, and one more at each threshold: difficulty 6 gives 7, and 9
            // or more gives all 9.
            _possibleWeather = new List<WeatherState>();

            //Available in all difficulty
            _possibleWeather.Add(Clear);
            _possibleWeather.Add(VeryMild);
            _possibleWeather.Add(Mild);
            _possibleWeather.Add(SomewhatMild);
            _possibleWeather.Add(Medium);

            //Available in harder difficulties
            if (difficultyLevel >= 3)
            {
                _possibleWeather.Add(Increasing);
            }
            if (difficultyLevel >= 5)
            {
                _possibleWeather.Add(Heavy);
            }
            if (difficultyLevel >= 7)
            {
                _possibleWeather.Add(Thick);
            }
            if (difficultyLevel >= 9)
            {
                _possibleWeather.Add(Blizzard);
            }
        }

        /// <summary>
        /// Sets the weather based on the given weather state
        /// </summary>
        /// <param name="weatherState"></param>
        private void SetWeather(int weatherState)
        {
            // The index must be within the list built by SetPossibleWeather.
            var state = _possibleWeather[weatherState];

            var emission = _snowParticles.emission;
            // Medium gives 0.2 * 2000 = 400 particles per second.
            emission.rateOverTime = state.Intensity * MaxIntensity;

            var main = _snowParticles.main;
            // Medium's speed of 0.4 gives 5 + 0.4 * (12 - 5) = 7.8.
            main.startSpeed = Mathf.Lerp(MinSpeed, MaxSpeed, state.Speed);

            // Each change draws a new duration.
            _weatherTimer = Random.Range(MinWeatherTime, MaxWeatherTime);
            _currentWeather = weatherState;
        }

        /// <summary>
        /// Change weather timer.
        /// </summary>
        void WeatherTimer()
        {
            // Uses scaled time, so the countdown stops while the game is paused.
            _weatherTimer -= Time.deltaTime;

            if (_weatherTimer <= 0)
            {
                ChangeWeather();
            }
        }

        /// <summary>
        /// Changes the weather to a random weather that is not the same with the situation.
        /// </summary>
        private void ChangeWeather()
        {
            // At either end the only move is inward: clear goes to VeryMild, and the heaviest
            // state steps down.
            if (_currentWeather == 0)
            {
                _currentWeather++;
            }
            else if (_currentWeather == _possibleWeather.Count - 1)
            {
                _currentWeather--;
            }
            else
            {
                // In the middle it picks up or down about evenly, one step at a time.
                var isUp = Random.Range(0f, 1f) > 0.5f;
                _currentWeather = isUp ? _currentWeather + 1 : _currentWeather - 1;
            }

            SetWeather(_currentWeather);

        }


        /// <summary>
        /// Weather loops based on the percentage. the chance for clear weather is higher.
        /// </summary>
        private void SetStartingWeather()
        {

            // Takes the clear branch with a 0.65 chance.
            if (Random.Range(0f, 1f) <= StartClearChance)
            {
                // Clear is not visible in this state.
                SetWeather(0);

                //Has a chance to make clear and stay clear
                _lockWeather = Random.Range(0f, 1f) < StayClearChance;
            }
            else
            {
                // Integer Range excludes the max, giving any index from 1 to Count-1, which is
                // every non-clear state.
                var randomIndex = Random.Range(1, _possibleWeather.Count);
                SetWeather(randomIndex);
            }

            // Started only after the first state's settings are applied.
            _snowParticles.Play();
            
        }

        #endregion

        /// <summary>
        /// Intensity and Speed are both 0 to 1 fractions, scaled in SetWeather.
        /// </summary>
        private class WeatherState
        {
            public float Intensity;
            public float Speed;
        }
    }
}
