CREATE TABLE settings (
    WebServicePort INTEGER NOT NULL DEFAULT 8083,
    WebServiceURL TEXT NOT NULL DEFAULT 'http://localhost',
    WebServiceUser TEXT NOT NULL DEFAULT '',
    WebServicePass TEXT NOT NULL DEFAULT '',
    RequireAuthentication TEXT NOT NULL DEFAULT 'N',
    WebServiceLogDateFormat TEXT NOT NULL DEFAULT 'dd/MM/yyyy HH:mm:ss',
    WebServiceNetsuiteURL TEXT NOT NULL DEFAULT 'https://suitetalk.api.netsuite.com/services/NetSuitePort_2021_1',
    WebServiceNetsuiteAPIVersion TEXT NOT NULL DEFAULT '2021_1',
    WebServiceNetsuiteAccount TEXT NOT NULL DEFAULT '',
    WebServiceNetsuiteConsumerKey TEXT NOT NULL DEFAULT '',
    WebServiceNetsuiteConsumerSecret TEXT NOT NULL DEFAULT '',
    WebServiceNetsuiteToken TEXT NOT NULL DEFAULT '',
    WebServiceNetsuiteTokenSecret TEXT NOT NULL DEFAULT '',
    SystemCurrencyCode TEXT NOT NULL DEFAULT 'AUD'
);
INSERT INTO settings DEFAULT VALUES;
