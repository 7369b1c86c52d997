/*
 * Lists the player's VK friends as plates, optionally filtered by name. Start closes the popup
 * unless the user is logged into VK and the server manager has friend data. Otherwise it asks VK
 * for the friends list. Each request shows the load popup, and the callback hides it on error or
 * on success. On success, existing plates are hidden and reused before new ones are instantiated.
 * Friends whose lowercased "first last" name lacks the filter are skipped, and at most 50 plates
 * are shown. SearchFriend stores a new filter and repeats the request.
 */
using System.Collections.Generic;
using System.Linq;
using com.playGenesis.VkUnityPlugin;
using Newtonsoft.Json;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class InviteFriendsPopup : Popup
    {
        /// <summary>
        /// The JsonProperty attributes map VK's snake_case JSON fields onto these properties.
        /// </summary>
        [System.Serializable]
        public class FriendVKData
        {
            [JsonProperty("id")]
            public string Id { get; private set; }

            [JsonProperty("first_name")]
            public string FirstName { get; private set; }

            [JsonProperty("last_name")]
            public string LastName { get; private set; }

            [JsonProperty("nickname")]
            public string Nickname { get; private set; }

            [JsonProperty("online")]
            public bool Online { get; private set; }
        }

        /// <summary>
        /// Only friends that pass the filter count toward this cap.
        /// </summary>
        private const int MaxCountOfFriendPlates = 50;

        [SerializeField]
        private Transform _friendPlatePrefab;

        [SerializeField]
        private Transform _friendPlatesRoot;

        [SerializeField]
        private InputField _nameInputField;

        [Inject]
        private ServerManager _serverManager;

        [Inject]
        private VkApi _vkApi;

        [Inject]
        private IInstantiator _instantiator;

        [Inject]
        private PopupManager _popupManager;

        private List<FriendVKData> _friendsData;
        private string _namesFilter;

        public void SearchFriend()
        {
            // Lowercased to match the lowercased full names. Empty input clears the filter, and
            // the next request shows all friends.
            _namesFilter = _nameInputField.text.ToLower();
            FetchFriendsFromVk();
        }

        private void Start()
        {
            if (!_vkApi.IsUserLoggedIn)
            {
                Close();
                return;
            }

            // This list is only checked for null. Plate contents come from the VK response.
            List<FriendData> friendData = _serverManager.FriendData;

            if (friendData == null)
            {
                Close();
                return;
            }

            FetchFriendsFromVk();
        }

        private void FetchFriendsFromVk()
        {
            _popupManager.ShowLoadPopup();

            VKRequest request = new VKRequest
            {
                attempt = 2,
                url = "friends.get?fields=nickname",
                CallBackFunction = VkFriendCallback
            };

            _vkApi.Call(request);
        }

        private void VkFriendCallback(VKRequest request)
        {
            // On error the plates are left as they were and only the load popup is hidden.
            if (request.error != null)
            {
                DebugWrapper.Log("error " + request.error.error_msg);
                _popupManager.HideLoadPopup();
            }
            else
            {
                // Parsed in two steps: first the outer object, then its "response" value, turned
                // back into JSON with ToString and read as a VKList.
                Dictionary<string, object> response = JsonConvert.DeserializeObject<Dictionary<string, object>>(request.response);
                VKList<FriendVKData> resultData = JsonConvert.DeserializeObject<VKList<FriendVKData>>(response["response"].ToString());
                List<Transform> emptyFriendPlates = new List<Transform>();

                // Every existing plate is hidden and becomes reusable. Plates left unused after
                // the loop stay hidden.
                foreach (Transform friendPlate in _friendPlatesRoot)
                {
                    friendPlate.gameObject.SetActive(false);
                    emptyFriendPlates.Add(friendPlate);
                }

                int friendPlateCount = 0;

                foreach (FriendVKData friendData in resultData.items)
                {
                    string friendFullName = string.Format("{0} {1}", friendData.FirstName, friendData.LastName)
                        .ToLower();

                    // With the filter "ann", "Anna Petrova" becomes "anna petrova" and matches,
                    // while "Ivan Sidorov" is skipped.
                    if (!string.IsNullOrEmpty(_namesFilter) && !friendFullName.Contains(_namesFilter))
                    {
                        continue;
                    }

                    FriendPanel friendPlate;

                    if (emptyFriendPlates.Count == 0)
                    {
                        // Created through the Zenject instantiator so the plate's injections are
                        // filled. It is parented with worldPositionStays false so it keeps its
                        // layout values.
                        friendPlate = _instantiator.InstantiatePrefabForComponent<FriendPanel>(_friendPlatePrefab);
                        friendPlate.transform.SetParent(_friendPlatesRoot, false);
                    }
                    else
                    {
                        // The first reusable plate is taken and removed from the list so it is not
                        // used twice.
                        friendPlate = emptyFriendPlates.First().GetComponent<FriendPanel>();
                        emptyFriendPlates.Remove(friendPlate.transform);
                    }

                    friendPlate.SetFriendData(friendData);
                    friendPlate.gameObject.SetActive(true);

                    friendPlateCount++;

                    if (friendPlateCount == MaxCountOfFriendPlates)
                    {
                        break;
                    }
                }

                _popupManager.HideLoadPopup();
            }
        }
    }
}
