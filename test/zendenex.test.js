// ZendeNex in Chromium, on its example page: drops, data URLs, resizing, uploads.
const test = require('node:test');
const assert = require('node:assert');
const t = require('./site').sitePage('/zendenex.html', 'Zoe');

// Drops on #Drop a PNG file of the size given and/or the data given, and waits for the page's answer.
async function drop(what) {
  await t.page.evaluate(async what => {
    jQuery('#Stored').removeAttr('src');
    const dt = new DataTransfer();
    if (what.png) {
      const c = document.createElement('canvas');
      [c.width, c.height] = what.png;
      const blob = await new Promise(r => c.toBlob(r, 'image/png'));
      dt.items.add(new File([blob], 'drop.png', { type: 'image/png' }));
    }
    for (const type in what.data) dt.setData(type, what.data[type]);
    document.querySelector('#Drop').dispatchEvent(new DragEvent('drop', { dataTransfer: dt, bubbles: true, cancelable: true }));
  }, what);
  await t.page.waitForFunction(() => document.querySelector('#Stored').naturalWidth > 0 || jQuery('#Error').text());
  return t.page.evaluate(() => ({ url: jQuery('#Url').text(), selectTo: jQuery('#SelectTo').text(), error: jQuery('#Error').text(),
    src: jQuery('#Stored').attr('src'), size: [document.querySelector('#Stored').naturalWidth, document.querySelector('#Stored').naturalHeight] }));
}

let stored;
test('a dropped PNG file is read, fitted to 800 x 800 and stored', async () => {
  const r = await drop({ png: [1600, 600] });
  assert.deepStrictEqual([r.size, r.selectTo, r.error], [[800, 300], '#Drop', '']);
  stored = t.site.url + r.src.slice(1);
  assert.strictEqual(await t.page.evaluate(() => jQuery('#Drop').identifier()), '#Drop:DIV');
});

test('a dropped image URL is fetched through file.getimg.php, fitted and stored', async () => {
  const r = await drop({ data: { 'text/uri-list': stored } });
  assert.deepStrictEqual([r.url, r.size, r.error], [stored, [800, 300], '']);
});

test('the URL chosen from a drop: an imgurl pair, the http:// prefix; one the server cannot fetch is an Ajax Load Error', async () => {
  let r = await drop({ data: { 'text/plain': 'http://127.0.0.1:1/search?q=a&imgurl=http%3A%2F%2F127.0.0.1%3A1%2Fb.png&w=1' } });
  assert.deepStrictEqual([r.url, r.error], ['http://127.0.0.1:1/b.png', 'Ajax Load Error']);
  r = await drop({ data: { 'text/plain': stored.replace('http://', '').replace('.png', '-none.png') } });
  assert.deepStrictEqual([r.url, r.error], [stored.replace('.png', '-none.png'), 'Ajax Load Error']);
});

test('GetDataUrlAw: a data URL passes through; a reply without a real image is an Ajax Load Error', async () => {
  await t.page.route('**/file.getimg.php', route => route.fulfill({ contentType: 'application/json',
    body: JSON.stringify({ result: true, image: 'data:image/png;base64,AAAA', size: 12 }) }));
  const r = await t.page.evaluate(() => new Promise(done => {
    const log = [];
    new PnxCommon.Await()
      .addAw(ZendeNex.ImageMagic.getDataUrlAw, 'data:image/png;base64,QQ==')
      .addDx(aw => log.push(aw.result))
      .addAw(ZendeNex.ImageMagic.getDataUrlAw, '/img/quill16.png')
      .addFn(() => log.push('no error'))
      .handleDx('Ajax Load Error', () => done(log.concat('Ajax Load Error')))
      .commit();
  }));
  await t.page.unroute('**/file.getimg.php');
  assert.deepStrictEqual(r, ['data:image/png;base64,QQ==', 'Ajax Load Error']);
});

test('TrimImageAw keeps the aspect ratio, keeps each side within its limit, falls back to 856 x 2048 on zero', async () => {
  const sizes = await t.page.evaluate(async () => {
    async function trim(w, h, maxWidth, maxHeight, type) {
      const c = document.createElement('canvas');
      [c.width, c.height] = [w, h];
      const img = jQuery('<img>').appendTo(document.body);
      await new Promise(r => img.on('load', r).attr('src', c.toDataURL()));
      const data = await new Promise(r => new PnxCommon.Await()
        .addDl(aw => ZendeNex.HyperImg.trimImageAw(aw, img, maxWidth, maxHeight, type, null)).addDx(aw => r(aw.result)).commit());
      const out = new Image();
      out.src = data;
      await out.decode();
      img.remove();
      return [data.slice(5, 15), out.width, out.height];
    }
    return [await trim(1712, 600, 856, 2048, 'image/jpeg'), await trim(300, 900, 100, 300, null),
      await trim(500, 500, 200, 400, null), await trim(3000, 2500, 0, 0, null), await trim(100, 2100, 0, 0, null)];
  });
  assert.deepStrictEqual(sizes, [['image/jpeg', 856, 300], ['image/png;', 100, 300], ['image/png;', 200, 200],
    ['image/png;', 856, 713], ['image/png;', 98, 2048]]);
});

test('ImageMagic.UploadDataImgAw stores at toUrl; a refusal reaches the caller as Ajax Load Error', async () => {
  const png = 'data:image/png;base64,' + require('node:fs').readFileSync(__dirname + '/../site/img/quill16.png').toString('base64');
  const upload = () => t.page.evaluate(png => new Promise(done => new PnxCommon.Await()
    .addAw(ZendeNex.ImageMagic.uploadDataImgAw, 'db/zende/q.png', png)
    .addFn(() => done('stored'))
    .handleDx('Ajax Load Error', () => done('Ajax Load Error'))
    .commit()), png);
  assert.strictEqual(await upload(), 'stored');
  assert.strictEqual((await t.page.request.get('/db/zende/q.png')).status(), 200);
  await t.page.route('**/db/files.store', route => route.fulfill({ status: 413, body: 'too large' }));
  assert.strictEqual(await upload(), 'Ajax Load Error');
});
