/*
 * Decides whether a UI element tied to one or more hide entities is shown to the current user, and
 * reports the decision through the MakeVisible and MakeHidden callbacks. Entities are watched by a
 * multi-entity observer. Its ambiguous callback runs the check over all watched values, and its
 * unambiguous callback runs it on a single value. The static session-changed event runs the same
 * check again when the security principal changes. Callers set the callbacks, Add entities and
 * call Start; Dispose detaches from the static event.
 */
using System;
using System.Linq;

using Daltetia.Data;
using Daltetia.IO;
using Daltetia.Security;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public sealed class HideLevelObserver<THideEntityType> : IDisposable
                                                                where THideEntityType : EntityBase
    {
        #region Constructors


        /// <summary>
        /// The comparer is passed to the observer to tell entities apart, and the getter extracts
        /// the integer hide level from an entity.
        /// </summary>
        public HideLevelObserver(Func<THideEntityType, THideEntityType, bool> valueComparer,
                                 Func<THideEntityType, int> hideValueGetter)
        {
            _hideValueGetter = hideValueGetter;
             
            // Subscribes to a static event, which keeps this instance reachable until Dispose
            // unsubscribes.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;

            _observer = new MultiEntityReadOnlyObserver<THideEntityType>(valueComparer)
            {
                ValuesAmbigious = () => Evaluate(),
                ValuesUnambigious = (x) => Evaluate(x)
            };
        }

       
        #endregion

        #region Event handlers

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            // With no watched entities, neither callback is invoked.
            if (!_observer.Values.Any()) return;

            if (_observer.AreValuesAmbigious)
                Evaluate();
            else
                Evaluate(_observer.Values.First());
        }

        #endregion

        #region Publics

        public void Add(THideEntityType hideEntity) => _observer.Add(hideEntity);
        
        public void Start()
        {
            // With no entities added, the observer is not started and neither callback fires.
            if (!_observer.Values.Any()) return;

            _observer.Start();

            // Start evaluates at once, so the callbacks should be assigned before Start is called.
            if (_observer.AreValuesAmbigious)
                Evaluate();
            else
                Evaluate(_observer.Values.First());
        }
                

        public void Stop() => _observer.Stop();
        

        public void Clear()
        {
            // Clearing always reports hidden, even when the caller had nothing shown.
            _observer.Clear();
            MakeHidden?.Invoke();
        }

        /// <summary>
        /// Unlike Clear, this does not invoke MakeHidden.
        /// </summary>
        public void Dispose()
        {
            _observer.Clear();
            CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
        }

        /// <summary>
        /// True when the latest evaluation considered all watched values rather than a single one.
        /// </summary>
        public bool AreValuesAmbigious { get; private set; }

        /// <summary>
        /// Public callbacks; when one is null, the decision is skipped silently.
        /// </summary>
        public Action MakeHidden;

        public Action MakeVisible;

        #endregion

        #region Privates

        /// <summary>
        /// A default user sees the element only when the level is 0. Any other user needs the level
        /// to be at most their HideLevel and the device's OEM brand id to equal their AccountId.
        /// For example, level 2 with a user HideLevel of 3 and a matching id is visible, while
        /// level 4 is hidden.
        /// </summary>
        private void Evaluate(THideEntityType value)
        {
            AreValuesAmbigious = false;

            int hideLevel = _hideValueGetter(value);
            string hideLevelOemId = ((IDevice)value.Device).DeviceInfo.OemBrandId;

            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser)
            {
                if (hideLevel == 0)
                    MakeVisible?.Invoke();
                else
                    MakeHidden?.Invoke();
            }
            else if (hideLevel <= CurrentUserSecuityPrincipal.HideLevel &&
                        hideLevelOemId == CurrentUserSecuityPrincipal.AccountId)
                MakeVisible?.Invoke();
            else
                MakeHidden?.Invoke();
        }

        /// <summary>
        /// Multi-value rule. A default user sees the element only when every level is 0. For other
        /// users, all-zero levels are visible without any OEM check. Nonzero levels from a single
        /// OEM id are judged by the largest one: levels {0, 2, 5} against a user HideLevel of 3
        /// hide, because 5 is greater than 3. Nonzero levels across several OEM ids always hide.
        /// </summary>
        private void Evaluate()
        {
            AreValuesAmbigious = true;

            int[] hideLevets = _observer
                                    .Values
                                    .Select(i => _hideValueGetter(i))
                                    .Distinct()
                                    .ToArray();

            string[] hideLevelOemIds = _observer
                                            .Values
                                            .Select(i => ((IDevice)i.Device).DeviceInfo.OemBrandId)
                                            .Distinct()
                                            .ToArray();

            var otherwiseVisible = false;

            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser)
                otherwiseVisible = hideLevets.All(i => i == 0);
            else
            {
                //Duplicates removed before computing the condition
                var otherwiseInvisibles = hideLevets
                                            .Where(i => (i > 0))
                                            .Distinct()
                                            .ToList();

                //If value(s) is prohibited to be seen by the user, is his level high?
                //If exists at least one prohibited value and nobody else other than him can see these values
                //then we care the maximum value and the rest do not matter
                if (otherwiseInvisibles.Any() && hideLevelOemIds.Length == 1)
                {
                    // Only the highest nonzero level matters here, since a user allowed to see it
                    // is also allowed to see the lower ones.
                    var hideLevel = otherwiseInvisibles.Max();
                otherwiseVisible = (hideLevel <= CurrentUserSecuityPrincipal.HideLevel &&
                            CurrentUserSecuityPrincipal.AccountId == hideLevelOemIds.Single());
                }
                //If there at least one prohibited value then cannot be visible
                else if (otherwiseInvisibles.Any())
                    otherwiseVisible = false;
                else
                    otherwiseVisible = true;
            }

            if (otherwiseVisible)
                MakeVisible?.Invoke();
            else
                MakeHidden?.Invoke();
        }

        /// <summary>
        /// Watches the added entities and drives the two Evaluate overloads through its callbacks.
        /// </summary>
        private readonly MultiEntityReadOnlyObserver<THideEntityType> _observer;

        /// <summary>
        /// Extracts the hide level used by both evaluations.
        /// </summary>
        private Func<THideEntityType, int> _hideValueGetter;

        #endregion
    }
}
