/*
 * Lists the login methods: guest or one of two social network accounts.
 */
namespace Server {
	public enum LoginType {
		Guest,
		Facebook,
		Vkontakte
	}
}
