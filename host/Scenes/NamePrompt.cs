/*
 * Lays out the NamePrompt scene in code: a scene context, then a canvas root whose NicknamePrompt
 * receives each part through its named fields, and last a DoorOpener. The prompt is created before
 * its parts because every part is handed to it, and both gender buttons exist before they are
 * paired.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of "NamePrompt", after the tutorial's third battle: the name field, the two gender buttons (each
    /// the other's pair, both moving the portraits), the error label and the OK button (NicknamePrompt.TryName).
    /// </summary>
    public static class NamePromptScene
    {
        public static void Build()
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();

            var root = new GameObject("NamePrompt");
            root.AddComponent<Canvas>();
            var prompt = root.AddComponent<NicknamePrompt>();

            var window = Child("PromptWindow", root.transform);
            window.AddComponent<InputField>();
            Set(prompt, "m_promptWindow", window);

            var error = Child("Error", root.transform);
            Set(prompt, "m_errorText", error.AddComponent<Text>());
            var errorGroup = error.AddComponent<CanvasGroup>();
            // At alpha 0 the error label is invisible at start, though its text and layout stay in
            // place.
            errorGroup.alpha = 0;
            Set(prompt, "m_errorGroup", errorGroup);

            var portraits = Child<PortraitSelector>("Portraits", root.transform);
            Set(portraits, "_maleImage", Child<Image>("Male", portraits.transform));
            Set(portraits, "_femaleImage", Child<Image>("Female", portraits.transform));

            var male = GenderButton("MaleButton", Data.Genders.Male, root.transform, prompt, portraits);
            var female = GenderButton("FemaleButton", Data.Genders.Female, root.transform, prompt, portraits);
            // The buttons can only be paired once both exist, so each receives the other here
            // rather than inside GenderButton.
            Set(male, "m_pair", female);
            Set(female, "m_pair", male);

            Child<Button>("OkButton", root.transform).onClick.AddListener(prompt.TryName);

            new GameObject("DoorOpener").AddComponent<DoorOpener>();
        }

        private static NamePromptGenderButton GenderButton(string name, Data.Genders gender, Transform parent, NicknamePrompt prompt,
            PortraitSelector portraits)
        {
            var go = Child(name, parent);
            var button = go.AddComponent<Button>();
            var genderButton = go.AddComponent<NamePromptGenderButton>();
            Set(genderButton, "m_gender", gender);
            Set(genderButton, "m_namePromprt", prompt);
            Set(genderButton, "m_portraitSelector", portraits);
            // An Image already on the object is reused, so the button never ends up carrying two;
            // one is added only when none exists.
            var image = go.GetComponent<Image>();
            Set(genderButton, "m_image", image != null ? image : go.AddComponent<Image>());
            button.onClick.AddListener(genderButton.Choose);
            return genderButton;
        }
    }
}
