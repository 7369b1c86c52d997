using EngineStub;
using UI.Controls;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of the ads and social area: the social network select popup (its Facebook and VK login buttons close
    /// it), the offer wall button of the shipyard and the link buttons of the options screen.
    /// </summary>
    public static class AdsParts
    {
        /// <summary>The popup that Options shows for a guest: one login button per network.</summary>
        public static Popup SocialNetworkSelectPopup()
        {
            var popup = Placeholders.Prefab("SocialNetworkSelectPopup", typeof(Popup)).GetComponent<Popup>();
            foreach (var button in new AbstractSocialLoginButton[]
            {
                Placeholders.Prefab("FacebookButton", typeof(FacebookButton)).GetComponent<FacebookButton>(),
                Placeholders.Prefab("VkButton", typeof(VkButton)).GetComponent<VkButton>(),
            })
            {
                button.transform.SetParent(popup.transform, false);
                Object.DestroyImmediate(Get<Popup>(button, "_popup").gameObject);
                Set(button, "_popup", popup);
            }
            return popup;
        }

        /// <summary>The offer wall button among the shipyard's side buttons; it hides itself below its level.</summary>
        public static void AddOfferWallButton(Transform side)
        {
            var go = Child("OfferWallButton", side);
            go.AddComponent<Button>();
            go.AddComponent<OfferWallButton>();
        }

        /// <summary>The options screen's links: the Facebook group and the game's site.</summary>
        public static void AddLinks(Transform options)
        {
            Child("FacebookGroupButton", options).AddComponent<Button>().gameObject.AddComponent<FBGroupButton>();
            var link = Child("SiteButton", options);
            link.AddComponent<Button>();
            Set(link.AddComponent<LinkButton>(), "_link", "https://www.example.com/");
        }
    }
}
