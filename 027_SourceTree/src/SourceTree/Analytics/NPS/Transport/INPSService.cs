/*
 * Declares the HTTP calls of an NPS survey service for Refit to turn into a client: a heartbeat
 * check, survey submission, and per-user opt-in, opt-out, ignored-prompt and shown-prompt posts.
 */
using System.Threading.Tasks;

using Refit;

namespace SourceTree.Analytics.NPS.Transport {

	public interface INPSService {

		[Get( "/heartbeat" )]
		Task HeartbeatAsync();

		[Post( "/v1/survey/{user_id}/sourcetree" )]
		[Headers( "Authorization: Bearer" )]
		Task SubmitSurveyAsync(string user_id, [Body]NPSSurvey survey);

		[Post( "/v1/user-state/{user_id}/sourcetree/optin" )]
		[Headers( "Authorization: Bearer" )]
		Task OptInAsync(string user_id);

		[Post( "/v1/user-state/{user_id}/sourcetree/optout" )]
		[Headers( "Authorization: Bearer" )]
		Task OptOutAsync(string user_id);

		[Post( "/v1/user-state/{user_id}/sourcetree/ignore" )]
		[Headers( "Authorization: Bearer" )]
		Task RecordIgnoredPromptAsync(
			string user_id,
			[Header( "Display-Count" )]int displayCount );

		[Post( "/v1/user-state/{user_id}/sourcetree/show" )]
		[Headers( "Authorization: Bearer" )]
		Task RecordShownPromptAsync(
			string user_id,
			[Header( "Display-Count" )]int displayCount );
	}
}
