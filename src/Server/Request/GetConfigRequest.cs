/*
 * Server request for the game config. On success it stores the returned hash on ServerManager and
 * in PlayerPrefs, applies either the bundled local config or the server's file string, and resumes
 * login only once the intro has been shown. It always sends configHash as "empty", and errors are
 * ignored.
 */
namespace Server.Request
{
    using System.Collections.Generic;
    using Data;
    using Newtonsoft.Json;
    using UnityEngine;
    using Zenject;

    public class GetConfigRequest : BaseRequest
    {
        [Inject] private ServerManager _serverManager;

        public override string UrlExtension => "GetConfig";

        protected override int Retries => 3;

        public override void OnComplete( string result )
        {
            _serverManager.IsLoggingIn = false;
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);

            // The dictionary indexer throws if the response has no hash key.
            var hash = dict["hash"];
            
            _serverManager.SetConfigHash(hash);
            
            PlayerPrefs.SetString("configHash", hash);
            
            if (_serverManager.UseLocalConfig)
            {
                ConfigLoader.ApplyConfig(Resources.Load<TextAsset>("newModuleConfig-1-11").text);
            }
            else
            {
                ConfigLoader.ApplyConfig(dict["file"]);
            }

            // GetInt returns 0 for a missing key, so on a first launch login does not continue
            // here.
            if (PlayerPrefs.GetInt("IntroShown") != 0)
            {
                _serverManager.ContinueLogin();
            }
        }

        public override void AddParameters( IDictionary<string, string> input )
        {
            base.AddParameters(input);
            Parameters["configHash"] = "empty";
        }

        public override void OnError( string error ) { }
    }
}
