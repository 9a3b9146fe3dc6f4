// Stand-in for the deviantART muro jQuery plugin: $.fn.damuro gives a plain canvas to draw black lines on,
// on the background colour or image given, with query('image'), done, fail (a background that fails to load) and remove.
(function ($) {
  function Muro(el, options) {
    var self = this, $el = $(el), bg = String(options.background || 'rgba(255, 255, 255, 1.0)');
    var w = Math.max($el.width() || 0, 300), h = Math.max($el.height() || 0, 200);
    var canvas = this.canvas = $("<canvas class='MuroCanvas' style='display:block;cursor:crosshair'/>").attr({ width: w, height: h }).appendTo($el)[0];
    var ctx = canvas.getContext('2d');
    this.failFns = [];
    if (/^(rgb|#)/i.test(bg)) {
      ctx.fillStyle = bg;
      ctx.fillRect(0, 0, w, h);
    } else {
      var img = new Image();
      img.onload = function () { ctx.drawImage(img, 0, 0, w, h); };
      img.onerror = function () { $.each(self.failFns, function (i, fn) { fn.call(el, { error: 'no background ' + bg }); }); };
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
  // The editor's own Done button is not stood in for, so done callbacks are kept and never called.
  Muro.prototype.done = function (fn) { return this; };
  Muro.prototype.fail = function (fn) { this.failFns.push(fn); return this; };
  Muro.prototype.open = function () { return this; };
  Muro.prototype.query = function (name, opts, cb) {
    if (name === 'image') cb({ image: this.canvas.toDataURL('image/png') });
    return this;
  };
  Muro.prototype.remove = function () { $(this.canvas).remove(); return this; };
  $.fn.damuro = function (options) {
    if (options === undefined) return this.data('damuro');
    return this.each(function () { $(this).data('damuro', new Muro(this, options)); });
  };
})(jQuery);
