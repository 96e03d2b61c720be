namespace AlriRo.Footer
{
	/// <summary>
	/// This should match the ZalveMex Ionic Project
	/// </summary>
	public static class FooterCommands
	{
		/// <summary>
		/// Each value must stay identical to the string used by the web project. Changing one here
		/// alone stops that command from matching.
		/// </summary>
		public const string URI_SCHEME = "native";

		/// <summary>
		/// Opens the PushLog page
		/// </summary>
		public const string ACTION_PUSHLOG = "pushlog";

		/// <summary>
		/// Opens the app to the phase 2 Ionic page
		/// </summary>
		public const string ACTION_BROWSE = "browse";

		/// <summary>
		/// starts the camera
		/// </summary>
		public const string ACTION_CAMERA = "camera";

		/// <summary>
		/// Share current Link of the app
		/// </summary>
		public const string ACTION_SHARE = "share";

        /// <summary>
        /// Start SMS Intent
        /// </summary>
        public const string ACTION_SMS = "sms";

		/// <summary>
		/// Track Ionic Events
		/// </summary>
		public const string ACTION_EVENTS = "event";

        /// <summary>
        /// Keys that go with the camera action, kept beside the other command strings.
        /// </summary>
        public const string CAMERA_EMAIL = "email";
		public const string CAMERA_SUBJECT = "subject";
		public const string CAMERA_MESSAGE = "message";
		public const string CAMERA_PROMPT = "prompt";


		/// <summary>
		/// Ionic Footer Route
		/// </summary>
		public const string IONIC_FOOTER = "ionic";

        /// <summary>
        /// Choose Tenant Footer
        /// </summary>
        public const string CHOOSE_TENANT_FOOTER = "tenantlist";

        /// <summary>
        /// Footer route names, alongside IONIC_FOOTER, CHOOSE_TENANT_FOOTER and HOME_FOOTER.
        /// Changing the text changes which route the web side must send.
        /// </summary>
        public const string PUSH_CAT_FOOTER = "pushcat";

		public const string RATE_FOOTER = "rate";

		/// <summary>
		/// default page
		/// </summary>
		public const string HOME_FOOTER = "home";
	}
}
