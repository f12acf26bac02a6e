/*
 * Keeps an autosave copy of a form in browser local storage so that an unfinished entry can be
 * recovered later. Each form is stored under one key built from the Base64 of the signed-in user's
 * name, the method OID and a context identity. That key holds a JSON list of control-key and value
 * pairs, which form controls and grids share. Each save reads the list, replaces or appends the
 * one entry for its control, and writes the whole list back. HasPreloadedData and
 * RecoverPreloadedData read the same key, and CleanPreloadedData removes it. LoadUserNameAsync
 * runs before each access so that the key includes the user name once it is known.
 */
using Blazored.LocalStorage;
using Metis.Domain.Common.Controls;
using Metis.WebUI.Shared.Method;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AnyClone;
using Metis.Domain.Common.Definitions;
using BrabeniaGridVm = Metis.Domain.Grid.MetisGridVm;

namespace SharedUI.Shared
{
    public class MLocalStorage
    {

        private ILocalStorageService _localStorage { get; set; }
        AuthenticationStateProvider _authStateProvider;
        /// <summary>
        /// Enabled and AutoSaveEnabled must both be true for either save to write; HasPreloadedData
        /// checks only AutoSaveEnabled, and recovery and cleanup check neither.
        /// </summary>
        public bool Enabled { get; set; }

        public bool AutoSaveEnabled { get; set; } = true;
        public MethodVM Model { get; set; }
		/// <summary>
		/// Stays null without an auth provider or a named identity; string interpolation then
		/// renders it as empty, so the key starts with an underscore.
		/// </summary>
		private string _userNameB64;
		private readonly SemaphoreSlim _saving = new(1, 1);

		public MLocalStorage(ILocalStorageService ls)
        {
            _localStorage = ls;
        }

        public MLocalStorage(ILocalStorageService ls, AuthenticationStateProvider authStateProvider) : this(ls)
        {
            _authStateProvider = authStateProvider;
        }

		public async Task LoadUserNameAsync()
		{
			// Asks the provider only while no name is cached, so after the first success later
			// calls return at once, while an anonymous user is asked again on every call.
			if (_userNameB64 == null && _authStateProvider != null)
			{
				var authState = await _authStateProvider.GetAuthenticationStateAsync();
				if (authState != null)
				{
					var userName = authState.User.Identity?.Name;
					if (userName != null)
					{
						// The Base64 alphabet has no underscore, so the first underscore in the
						// key always ends the user part.
						_userNameB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
					}
				}
			}
		}

		/// <summary>
		/// Saves one form control's current value; nothing is read or written unless both switches
		/// are on.
		/// </summary>
		public async void AutoSaveHandler(string methodOID, string contextIdentity, BaseControl bcontrol)
        {
			if (!AutoSaveEnabled)
				return;
			if (!Enabled)
                return;

	        await LoadUserNameAsync();

            var MethodToSave = new AutoSavedMethod();

			// Read-modify-write of the whole control list; saves wait for each other, so a field
			// and the field that follows it do not overwrite each other's entry.
			await _saving.WaitAsync();
			try
			{
			// A missing key gives null, which starts a fresh list holding only this control.
			var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (metodojson != null)
            {
                var savedcontrols = JsonSerializer.Deserialize<List<JsonControl>>(metodojson);

                MethodToSave.Controls = savedcontrols;

                // Controls are matched by the string form of their Key, and only the first match
                // is updated.
                var indexControl = MethodToSave.Controls.FindIndex(c => c.Control == bcontrol.Key.ToString());
                if (indexControl > -1)
                {
                    MethodToSave.Controls[indexControl].ValueString = bcontrol.GetStoreData();
                }
                else
                {
                    MethodToSave.Controls.Add(new JsonControl()
                    {
                        Control = bcontrol.Key.ToString(),
                        ValueString = bcontrol.GetStoreData()
                    });
                }
            }
            else
            {
                MethodToSave.Controls.Add(new JsonControl()
                {
                    Control = bcontrol.Key.ToString(),
                    ValueString = bcontrol.GetStoreData()
                });
            }


            // The whole list is rewritten, so entries saved earlier for other controls survive.
            var jsonControls = JsonSerializer.Serialize(MethodToSave.Controls);

            await _localStorage.SetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}", jsonControls);
			}
			finally
			{
				_saving.Release();
			}

        }

        /// <summary>
        /// Stores a marked copy of the grid as one control entry, keyed by brabeniaGridKey, in the
        /// same list as the form controls.
        /// </summary>
        public async Task AutoSaveHandler(string methodOID, string contextIdentity, BrabeniaGridVm grid, string brabeniaGridKey)
        {
			if (!AutoSaveEnabled)
				return;
            if (!Enabled)
            {
                return;
            }
			
	        await LoadUserNameAsync();

            // The flag and the percentage changes below are applied to the result of Clone, not to
            // grid itself.
            var GridToSave = grid.Clone();

            // Set before serializing, so every stored grid carries IsRecoveryGrid as true.
            GridToSave.IsRecoveryGrid = true;

            // Rows are scanned only if at least one column has the percentage type.
            var hasPercentage = GridToSave.Columns.FindIndex(c => c.DataType == DataType.percentage) ;

            if (hasPercentage != -1)
            {
                for (int r = 0; r < GridToSave.Rows.Count; r++)
                {
                    for (int a = 0; a < GridToSave.Rows[r].Attributes.Count; a++)
                    {
						var ownerCol = GridToSave.Columns.Find(c => c.Key == GridToSave.Rows[r].Attributes[a].Key);
						if (ownerCol != null)
						{
							if (ownerCol.DataType == DataType.percentage)
							{
		                        // Only attributes whose edited value differs from Value are
		                        // rescaled; unchanged ones keep their edited value as is.
		                        if (GridToSave.Rows[r].Attributes[a].Value != GridToSave.Rows[r].Attributes[a].EditedValue)
		                        {

		                            double theEditedValue = 0;
		                            // New rows divide by 10000 and existing rows by 100, so an
		                            // edited 2500 becomes 0.25 on a new row and 25 on an existing
		                            // one.
		                            if (GridToSave.Rows[r].AddedAsNew) //fue creado como nuevo
		                            {
		                                theEditedValue = Convert.ToDouble(GridToSave.Rows[r].Attributes[a].EditedValue.ToString()) / 10000;
		                            }
		                            else//Es una edicion
		                            {
		                                theEditedValue = Convert.ToDouble(GridToSave.Rows[r].Attributes[a].EditedValue.ToString()) / 100;
		                            }
		                            GridToSave.Rows[r].Attributes[a].EditedValue = theEditedValue;
                                    
		                        }
					    }
					}
                    }

                }
            }

            // The grid is serialized whole and stored as the ValueString of a single entry.
            var SerializedGrid = JsonSerializer.Serialize(GridToSave);

            var MethodToSave = new AutoSavedMethod();

			var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (metodojson != null)
            {
                var savedcontrols = JsonSerializer.Deserialize<List<JsonControl>>(metodojson);

                MethodToSave.Controls = savedcontrols;

                // A form control whose Key string equals brabeniaGridKey maps to this same entry.
                var indexControl = MethodToSave.Controls.FindIndex(c => c.Control == brabeniaGridKey);
                if (indexControl > -1)
                {
                    MethodToSave.Controls[indexControl].ValueString = SerializedGrid;
                }
                else
                {
                    MethodToSave.Controls.Add(new JsonControl()
                    {
                        Control = brabeniaGridKey,
                        ValueString = SerializedGrid
                    });
                }
            }
            else
            {
                MethodToSave.Controls.Add(new JsonControl()
                {
                    Control = brabeniaGridKey,
                    ValueString = SerializedGrid
                });
            }


            var jsonControls = JsonSerializer.Serialize(MethodToSave.Controls);

            await _localStorage.SetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}", jsonControls);


        }



        /// <summary>
        /// Loads the user-name prefix first so the removal targets the same key the saves wrote.
        /// </summary>
        public async void CleanPreloadedData(string methodOID, string contextIdentity)
        {
			await LoadUserNameAsync();
			await _localStorage.RemoveItemAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
        }

        /// <summary>
        /// Returns the stored list wrapped in AutoSavedMethod, or null when the key is absent; grid
        /// entries come back as serialized JSON in ValueString.
        /// </summary>
        public async Task<AutoSavedMethod> RecoverPreloadedData(string methodOID, string contextIdentity)
		{
			await LoadUserNameAsync();

			var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");

            if (metodojson != null)
            {
                var savedcontrols = JsonSerializer.Deserialize<List<JsonControl>>(metodojson);

                return new AutoSavedMethod()
                {
                    Controls = savedcontrols
                };
            }

            return null;
        }

        /// <summary>
        /// Reports only whether the key exists, and gives false whenever AutoSaveEnabled is off,
        /// even if data is stored.
        /// </summary>
        public async Task<bool> HasPreloadedData(string methodOID, string contextIdentity)
		{
            if (!AutoSaveEnabled)
                return false;
			await LoadUserNameAsync();
			var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (metodojson != null)
            {
                return true;
            }
            return false;
        }


        public class AutoSavedMethod
        {
            /// <summary>
            /// Starts as an empty list so a fresh save can Add to it; the saves replace it with the
            /// deserialized list when data exists.
            /// </summary>
            public List<JsonControl> Controls { get; set; } = new List<JsonControl>();
        }

        public class JsonControl
        {
            public string Control { get; set; }
            public string ValueString { get; set; }
        }



    }
}
