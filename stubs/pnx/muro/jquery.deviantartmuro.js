// Stand-in for the deviantART muro jQuery plugin: $.fn.damuro gives a plain canvas to draw black lines on, with query('image'), done, fail, remove.
(function ($) {
  function Muro(el, options) {
    var self = this, $el = $(el), bg = String(options.background || 'rgba(255, 255, 255, 1.0)');
    var w = Math.max($el.width() || 0, 300), h = Math.max($el.height() || 0, 200);
    var canvas = document.createElement('canvas');
    canvas.width = w;
    canvas.height = h;
    canvas.className = 'MuroCanvas';
    canvas.style.display = 'block';
    canvas.style.cursor = 'crosshair';
    $el.append(canvas);
    var ctx = canvas.getContext('2d');
    this.canvas = canvas;
    this.doneFns = [];
    this.failFns = [];
    this.state = null;
    if (/^(rgb|#)/i.test(bg)) {
      ctx.fillStyle = bg;
      ctx.fillRect(0, 0, w, h);
      setTimeout(function () { self.settle('done'); }, 0);
    } else {
      var img = new Image();
      img.onload = function () { ctx.drawImage(img, 0, 0, w, h); self.settle('done'); };
      img.onerror = function () { self.settle('fail', 'background image failed to load: ' + bg); };
      img.src = bg;
    }
    var drawing = false;
    function at(e) {
      var r = canvas.getBoundingClientRect();
      return { x: (e.clientX - r.left) * w / r.width, y: (e.clientY - r.top) * h / r.height };
    }
    $(canvas).on('mousedown', function (e) {
      var p = at(e);
      drawing = true;
      ctx.strokeStyle = '#000';
      ctx.lineWidth = 2;
      ctx.lineCap = 'round';
      ctx.beginPath();
      ctx.moveTo(p.x, p.y);
      e.preventDefault();
    }).on('mousemove', function (e) {
      if (!drawing) return;
      var p = at(e);
      ctx.lineTo(p.x, p.y);
      ctx.stroke();
    });
    $(document).on('mouseup', function () { drawing = false; });
  }
  Muro.prototype.settle = function (state, why) {
    this.state = state;
    this.why = why;
    var fns = state === 'done' ? this.doneFns : this.failFns;
    while (fns.length) fns.shift().call(this, why);
  };
  Muro.prototype.done = function (fn) {
    if (this.state === 'done') fn.call(this); else if (!this.state) this.doneFns.push(fn);
    return this;
  };
  Muro.prototype.fail = function (fn) {
    if (this.state === 'fail') fn.call(this, this.why); else if (!this.state) this.failFns.push(fn);
    return this;
  };
  Muro.prototype.open = function () { return this; };
  Muro.prototype.query = function (name, opts, cb) {
    if (name === 'image' && cb) cb({ image: this.canvas.toDataURL('image/png') });
    return this;
  };
  Muro.prototype.remove = function () {
    $(this.canvas).remove();
    return this;
  };
  $.fn.damuro = function (options) {
    if (options === undefined) return this.data('damuro');
    return this.each(function () {
      var old = $(this).data('damuro');
      if (old) old.remove();
      $(this).data('damuro', new Muro(this, options));
    });
  };
})(jQuery);
