// Stand-in for Facebook's JavaScript SDK: a plain window.FB (getLoginStatus, login, api) keeping its login in localStorage "FbStandIn".
(function () {
  var KEY = 'FbStandIn';
  function user() {
    try { return JSON.parse(window.localStorage.getItem(KEY) || 'null'); } catch (e) { return null; }
  }
  function status() {
    var u = user();
    return u && u.id ? { status: 'connected', authResponse: { userID: u.id } } : { status: 'unknown' };
  }
  window.FB = {
    getLoginStatus: function (cb) { cb(status()); },
    login: function (cb, options) {
      var name = window.prompt('Facebook stand-in: log in as', 'Player');
      name = name ? String(name).replace(/^\s+|\s+$/g, '') : '';
      if (name) window.localStorage.setItem(KEY, JSON.stringify({ id: 'fb-' + name, name: name }));
      if (cb) cb(name ? status() : { status: 'unknown' });
    },
    api: function (path, cb) {
      var u = user();
      if (path === '/me' && u) cb({ id: u.id, name: u.name });
      else cb({ error: { message: u ? 'unknown path ' + path : 'not logged in' } });
    }
  };
})();
