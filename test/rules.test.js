// The rules the Grid pages rest on: Await's chains, the grid image URL, SaveAw.
const test = require('node:test');
const assert = require('node:assert');
const t = require('./site').sitePage('/my-grids.html', 'Rita');

test('Await: steps in order passing results, RequireResultAw aborts, a thrown name reaches its handler and RethrowAw passes it up', async () => {
  const log = await t.page.evaluate(() => new Promise(done => {
    const A = PnxCommon.Await, log = [];
    new A().addDl(aw => aw.done(false)).addAw(A.requireResultAw, true).addFn(() => log.push('not after abort')).commit();
    new A()
      .addFn(() => log.push('fn'))
      .addDl(aw => setTimeout(() => aw.done(5), 10))
      .addAw((aw, a, b) => aw.done(aw.result + a + b), 1, 2)
      .addDx(aw => log.push('result ' + aw.result))
      .addDl(aw => new A()
        .addDl(inner => inner.throwEx(PnxRetro.LocalExceptions.error('Ajax Load Error', 'lost', 'test')))
        .addFn(() => log.push('not after throw'))
        .handleDx('Other', () => log.push('not another name'))
        .handleDx('Ajax Load Error', A.rethrowAw)
        .addFn(() => log.push('not after rethrow'))
        .commit(aw))
      .addFn(() => log.push('not after the inner throw'))
      .handleDl('Ajax Load Error', aw => { log.push('handled'); aw.done(); })
      .addFn(() => done(log.concat('after handler')))
      .commit();
  }));
  assert.deepStrictEqual(log, ['fn', 'result 8', 'handled', 'after handler']);
});

test('MakeGdUrl busts the cache within an hour of a change, not after', async () => {
  const urls = await t.page.evaluate(() => [Date.now(), Date.now() - 3600001].map(t => Grid.MyGrids.makeGdUrl({ fileName: 'a.png', utc_modified: t })));
  assert.match(urls[0], /^\/db\/grid\/images\/a\.png\?/);
  assert.strictEqual(urls[1], '/db/grid/images/a.png');
});

test('SaveAw keeps a stored GridData, renamed, with its share flag', async () => {
  const list = await t.page.evaluate(() => new Promise(done => {
    const A = PnxCommon.Await, gd = { name: 'Old', fileName: 'r.png', shared: true, ownerId: PnxCommon.Snsb.masterId };
    new A()
      .addAw(PnxCommon.PnxThings.storeThingAw, 'r.png', gd.ownerId, 'GridData', true, gd)
      .addDl(aw => Grid.MyGrids.saveAw(aw, 'r.png', 'New'))
      .addDl(aw => PnxCommon.PnxThings.retrieveListAw(aw, 'r.png', null, 'GridData', false))
      .addDx(aw => done(aw.result))
      .commit();
  }));
  assert.deepStrictEqual([list.length, list[0].shared, list[0].thing.name, list[0].thing.shared], [1, true, 'New', true]);
});
