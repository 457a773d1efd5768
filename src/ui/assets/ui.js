// Admin pages: the login form checks its credentials with 'auth' and keeps them in the login cookie;
// the settings form is saved through a POST to 'settings'.
function showMessage(text) {
    document.getElementById('message').textContent = text;
}

function readResult(response) {
    return response.json();
}

var loginForm = document.getElementById('loginForm');
if (loginForm) {
    loginForm.onsubmit = function (event) {
        event.preventDefault();
        var credentials = btoa(loginForm.user.value + ':' + loginForm.password.value);
        fetch('auth', { headers: { Authorization: 'Basic ' + credentials } }).then(readResult).then(function (result) {
            if (result.resultStatus === 1) {
                document.cookie = document.body.dataset.cookieName + '=' + encodeURIComponent(credentials) + '; path=/';
                location.href = 'settings';
            } else {
                showMessage(result.message);
            }
        });
    };
}

var settingsForm = document.getElementById('settingsForm');
if (settingsForm) {
    settingsForm.onsubmit = function (event) {
        event.preventDefault();
        fetch('settings', { method: 'POST', body: new URLSearchParams(new FormData(settingsForm)) }).then(readResult).then(function (result) {
            showMessage(result.message);
        });
    };
}
