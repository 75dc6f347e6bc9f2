/*
 * Checks at start-up that the OEM branding info, the embedded authorisation codes and the secure
 * device passwords all describe the same set of ids, then initialises the user and brand
 * principals from them. Execute fetches the OEM info into _oemsInfo, runs the cross-set checks,
 * then the Guard overloads, then Restore. Both Guard overloads read _oemsInfo, so they need
 * Execute's fetch first. A failed check throws InvalidOperationException listing the offending
 * ids, which stops start-up before any principal is initialised.
 */
namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Serialization;

    using Daltetia.Dbug;
    using Daltetia.Session;
    using Daltetia.Branding;
    using Daltetia.IO;
    using Daltetia.Xml;

    /// <summary>
    /// NonShared creation gives every import its own instance, with its own fetched OEM info.
    /// </summary>
    [Export(typeof(BootstrapProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BootstrapProvider
    {
        private readonly IOemBrandingInfoProvider _oemsProvider;

        /// <summary>
        /// Filled by Execute and read by Guard and Restore; it stays null until Execute runs.
        /// </summary>
        private IEnumerable<IOemInfo> _oemsInfo;

        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="BootstrapProvider"/>.
        /// </summary>
        /// <param name="oemsProvider">The oem info provider.</param>
        [ImportingConstructor]
        public BootstrapProvider(IOemBrandingInfoProvider oemsProvider)
        {
            this._oemsProvider = oemsProvider;
        }

        /// <summary>
        /// Executes bootstrapper load operations.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void Execute()
        {
            this._oemsInfo = this._oemsProvider.Fetch();

            var authCodes = new AuthorisationCodeCollection();
            using (var passwords = new SecureDevicePasswordCollection())
            {
                // Except works on distinct sets: missingAuthCodes holds password ids that have no
                // authorisation code, and missingPasswords holds the reverse. For example,
                // passwords A and B with only code A make missingAuthCodes contain B.
                var missingAuthCodes = passwords.Select(i => i.Id).Except(authCodes.Select(i => i.Id));

                var missingPasswords = authCodes.Select(i => i.Id).Except(passwords.Select(i => i.Id));

                // Every id named as a secondary account must itself be a password id.
                var missingAccounts =
                    passwords
                        .Where(i => i.SecondaryAccounts != null)
                        .SelectMany(i => i.SecondaryAccounts)
                        .Except(passwords.Select(i => i.Id));

                // missingOemInfo holds OEM ids that have no password; mismatchedOemsInfo holds
                // password ids that have no OEM info.
                var missingOemInfo = this._oemsInfo.Select(i => i.Id).Except(passwords.Select(i => i.Id));

                var mismatchedOemsInfo =
                    passwords.Select(i => i.Id).Except(this._oemsInfo.Select(i => i.Id));

                // The checks run in this order and the first non-empty set throws, so later sets
                // are not reported in the same run; the queries are deferred and are only
                // evaluated here.
                if (missingAuthCodes.Any())
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Properties.Resources.MissingAuthcodesExMsg,
                            string.Join(",", missingAuthCodes.Distinct())));
                }

                if (missingPasswords.Any())
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Properties.Resources.MissingPasswordExMsg,
                            string.Join(",", missingPasswords.Distinct())));
                }

                if (missingAccounts.Any())
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Properties.Resources.MissingAccountsExMsg,
                            string.Join(",", missingAccounts.Distinct())));
                }

                // Only enforced with a debugger attached. A lone "Evtalin.DevUser" entry is
                // tolerated there.
                if (missingOemInfo.Any())
                {
                    if (Debugger.IsAttached && (missingOemInfo.Count() != 1 || missingOemInfo.FirstOrDefault() != "Evtalin.DevUser"))
                    {
                        throw new InvalidOperationException(
                            string.Format(
                                Properties.Resources.MissingOemInfoExMsg,
                                string.Join(",", missingOemInfo.Distinct())));
                    }
                }

                if (mismatchedOemsInfo.Any())
                {
                    throw new InvalidOperationException(
                        string.Format(
                            Properties.Resources.MismatchedOemInfoExMsg,
                            string.Join(",", mismatchedOemsInfo.Distinct())));
                }

                // Except ignores repeated ids, so duplicates pass the checks above. The Guard
                // overloads catch them, and Restore needs unique password ids because it builds a
                // dictionary keyed by them.
                this.Guard(passwords);
                this.Guard(authCodes);
                this.Restore(passwords);
            }
        }

        /// <summary>
        /// Throws when a password id appears more than once, listing each repeated id once, or when
        /// a password id has no OEM info.
        /// </summary>
        internal void Guard(SecureDevicePasswordCollection passwords)
        {
            var duplicatePasswords = passwords.GroupBy(i => i.Id).Where(i => i.Count() > 1);
            if (duplicatePasswords.Any())
            {
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.DuplicatePasswords,
                        string.Join(",",
                            duplicatePasswords
                            .Where(i => i.Count() > 1)
                            .Select(i => i.Key)
                            .Distinct())));
            }

            var pwordIds = passwords.Select(i => i.Id).ToList();
            var oemIds = this._oemsInfo.Select(i => i.Id).Distinct().ToList();

            var missingOemInfo = pwordIds.Except(oemIds);
            if (missingOemInfo.Any())
            {
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.MissingOemInfo,
                        string.Join(",", missingOemInfo)));
            }
        }

        /// <summary>
        /// Applies the same two checks as the password Guard to authorisation code ids.
        /// </summary>
        internal void Guard(AuthorisationCodeCollection authCodes)
        {
            var duplicateCodeIds = authCodes.GroupBy(i => i.Id).Where(i => i.Count() > 1);
            if (duplicateCodeIds.Any())
            {
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.DuplicateAuthorisationCodes,
                        string.Join(",",
                            duplicateCodeIds
                            .Where(i => i.Count() > 1)
                            .Select(i => i.Key)
                            .Distinct())));
            }

            var codeIds = authCodes.Select(i => i.Id).ToList();
            var oemIds = this._oemsInfo.Select(i => i.Id).Distinct().ToList();

            var missingOemInfo = codeIds.Except(oemIds);
            if (missingOemInfo.Any())
            {
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.MissingOemInfo,
                        string.Join(",", missingOemInfo)));
            }
        }

        /// <summary>
        /// Builds the secondary-account map, initialises the user principal with it and the default
        /// OEM, and then initialises the brand principal. In debug runs it can switch to the last
        /// used account before MakeStarted marks the principal as started.
        /// </summary>
        internal void Restore(SecureDevicePasswordCollection passwords)
        {
            // Only passwords that have secondary accounts get an entry; a repeated id would make
            // ToDictionary throw, which Guard has already ruled out.
            var subAccounts = passwords
                .Where(i => i.SecondaryAccounts != null)
                .ToDictionary(oem => oem.Id, oem => oem.SecondaryAccounts);

            // Under a debugger, "Evtalin.DevUser" gets every password id as a sub-account. This
            // throws if that id is already present.
            if (Debugger.IsAttached)
            {
                subAccounts.Add("Evtalin.DevUser", passwords.Select(i => i.Id));
            }

            CurrentUserSecuityPrincipal.Initialise(this._oemsInfo, this._oemsProvider.DefaultOem, subAccounts);
            CurrentBrandPrincipal.Initialise(this._oemsInfo);

            // Either an attached debugger or the session's debug mode enables this; the remembered
            // account is switched to only if both OEM info and a password exist with its id.
            if ((Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode) && !String.IsNullOrEmpty(DebugSessionMemento.LastAccountId))
            {
                var brand = this._oemsInfo.FirstOrDefault(i => i.Id == DebugSessionMemento.LastAccountId);
                if (brand == null)
                {
                    return;
                }

                var oem = passwords.FirstOrDefault(i => i.Id == DebugSessionMemento.LastAccountId);
                if (oem != null)
                {
                    CurrentUserSecuityPrincipal.ChangeToOemAccount(DebugSessionMemento.LastAccountId);
                }
            }

            CurrentUserSecuityPrincipal.MakeStarted();
        }
    }
}
