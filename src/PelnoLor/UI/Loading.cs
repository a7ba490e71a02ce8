/*
 * Loading indicator that mirrors the connection state of GameController's TimeRequest in its
 * localized text and a row of dots. It destroys itself on the first GameController.Tick or
 * TutorialTick and unsubscribes from all three in OnDestroy.
 */
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class Loading : UIItem
	{
		private LanguageRefresher	text;
		private Text				points;

        protected override void Awake()
        {
            base.Awake();

            text = this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Loading");
            points = this.GetComponentInAnchestorsByName<Text>("txt_Points");
        }

        private void Start()
		{
			GameController.Instance.TimeRequest.OnConnection += OnConnectionEvent;

			GameController.Tick += Tick;
            GameController.TutorialTick += Tick;
		}

		private void Tick(float deltaTime)
		{
			Destroy(gameObject);
		}

		private void OnDestroy()
		{
			GameController.Instance.TimeRequest.OnConnection -= OnConnectionEvent;

			GameController.Tick -= Tick;
            GameController.TutorialTick -= Tick;
		}

		private void OnConnectionEvent(object sender, Connection.ConnectionEventArgs args)
		{
			switch(args.Message)
			{
			case Connection.ConnectionTypes.Available:
			case Connection.ConnectionTypes.NotAvailable:
			case Connection.ConnectionTypes.Succeeded:
			case Connection.ConnectionTypes.Failed:
				// The message's enum name is appended to "request_" to form the language id.
				this.text.SetLanguageId("request_" + args.Message);
				break;

			case Connection.ConnectionTypes.RefreshedCheck:
			case Connection.ConnectionTypes.RefreshedLoad:
				this.text.SetLanguageId("request_Loading");
				// The dot count cycles with args.Time modulo 4: Time 6 gives "..", Time 8 gives no
				// dots.
				int iteration = args.Time % 4, i;
				string[] points = new string[iteration];
				for(i = 0; i < iteration; i++)
					points[i] = ".";
				this.points.text = string.Join(string.Empty, points);
				break;

			default:
				break;
			}
		}
	}
}
